/*
 * When it starts, reparents this object under the scene object named objectName.
 */
using UnityEngine;

public class AttachToObject : MonoBehaviour
{
    public string objectName;

    private void Start()
    {
        base.transform.SetParent(GameObject.Find(objectName).transform);
    }
}
