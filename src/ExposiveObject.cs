/*
 * Counts down to self-destruction once the player's centre point comes within dangerDistance. From
 * then on it sets the Warning animator trigger every frame and subtracts frame time from
 * timeToExplode, destroying the object at zero even if the player moves away again.
 */
using UnityEngine;

public class ExposiveObject : MonoBehaviour {
    [HideInInspector]
    public Transform playerCenterPoint;
    Vector3 distance;


	[SerializeField] public Animator anim;
    bool goingToBlow;
	public float timeToExplode = 3f;
	public float dangerDistance = 10f;


    // Use this for initialization
    void Start () {
        playerCenterPoint = GameObject.FindGameObjectWithTag("Player").transform.FindInHierarchy("Player_CenterPoint");
    }
	
	// Update is called once per frame
	void Update () {
        distance = playerCenterPoint.position - transform.position;
        if (distance.magnitude < dangerDistance)
        {
            goingToBlow = true;
        }
        if (goingToBlow)
        {
            anim.SetTrigger("Warning");
            timeToExplode -= Time.deltaTime;
        }
        if (timeToExplode <= 0)
        {
            Destroy(gameObject);
        }
    }
}
