/*
 * Shows or hides this object at Start depending on whether targetGameObject carries the component
 * chosen in componentType; FollowPath is the only choice.
 */
using UnityEngine;

public class EnableIfHasComponent : MonoBehaviour
{
    public enum ComponentType
    {
        FollowPath
    }

    public ComponentType componentType;
    public GameObject targetGameObject;

    // Use this for initialization
    void Start()
    {
        bool hasComponent = false;

        switch (componentType)
        {
            case ComponentType.FollowPath:
                {
                    // A Unity object converts to true only when present, so a missing component
                    // hides this object.
                    hasComponent = targetGameObject.GetComponent<FollowPath>();
                    break;
                }
        }

        gameObject.SetActive(hasComponent);
    }
}
