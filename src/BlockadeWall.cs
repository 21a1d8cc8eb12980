/*
 * Plays the Hide animation when asked, spawns the hide particle effect at the wall's position, and
 * destroys the wall once the Hide state has finished.
 */
using UnityEngine;

public class BlockadeWall : MonoBehaviour {
    Animator anim;
    public ParticleSystem hideParticles;

    [HideInInspector]
    public LevelEntrance levelEntrance;

	// Use this for initialization
	void Start () {
        anim = GetComponentInChildren<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
        // A normalizedTime above 1 means the current state has played past its end; waiting until
        // no transition is running keeps the wall from being destroyed while it is still blending.
        if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !anim.IsInTransition(0))
        {
            if(anim.GetCurrentAnimatorStateInfo(0).IsName("Hide"))
            {
                Destroy(gameObject);
            }
        }
	}

    public void DestroyBlockade()
    {
        anim.SetTrigger("Hide");
        Instantiate(hideParticles.gameObject, transform.position, Quaternion.identity);
    }
}
