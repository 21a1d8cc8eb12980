using UnityEngine;

/// <summary>
/// The drone of the drone power: it follows the "DronePosition" point of the player and stays
/// with the player from level to level (World puts it back on that point).
/// </summary>
public class FlyingDrone : MonoBehaviour
{
    [HideInInspector]
    public Transform targetTransform;
    public float followSpeed = 5f;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        targetTransform = GameData.FindInstance().sessionData.player.transform.FindChild("DronePosition");
    }

    void Update()
    {
        transform.position = Vector3.Lerp(transform.position, targetTransform.position, Time.deltaTime * followSpeed);
    }
}
