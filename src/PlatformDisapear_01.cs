/*
 * A platform that starts a countdown when the player or a barrel touches it. It warns, vanishes
 * with its collider off, then returns and can be triggered again.
 */
using UnityEngine;

public class PlatformDisapear_01 : MonoBehaviour {

    public float waitTime;
    public float warningTime;
    public float hideTime;

    private float actualTime;

    private bool isTriggered;

    private Animator anim;

	private bool isActive = true;

	void Awake () {
        anim = transform.FindChild("Graphics").GetComponent<Animator>();
    }

    void Update()
    {
        if (isTriggered)
        {
            TriggeredLife();
        }
    }

    void TriggeredLife()
    {
		actualTime -= Time.deltaTime;

		// The three thresholds run in sequence. With wait 3, warning 1 and hide 2, the warning
		// starts after 2 s, the platform vanishes at 3 s and returns at 5 s.
		if (actualTime <= warningTime)
        {
            anim.SetBool("Warning", true);
        }
        if (actualTime <= 0)
        {
            anim.SetBool("Hide", true);
            anim.SetBool("Warning", false);
            GetComponent<Collider2D>().enabled = false;
        }
        if(actualTime <= -hideTime)
        {
            anim.SetBool("Warning", false);
            anim.SetBool("Hide", false);

            isTriggered = false;

			isActive = true;
            GetComponent<Collider2D>().enabled = true;
        }   
    }

    void OnTriggerEnter2D (Collider2D col)
    {
		if (col.tag == "Player" && col.gameObject.GetComponent<PlatformerCharacter2D>().isStomping) {
			Debug.Log ("player Landed Stomp");

			if (isActive) {
				isTriggered = true;
				// A stomp starts the countdown at half the warning time, so the warning shows at
				// once. isActive is then cleared, which stops the player check below from
				// resetting the timer to waitTime.
				actualTime = warningTime / 2;
			}

			isActive = false;
		} 

        if (col.tag == "Player" || col.tag == "Barrel")
        {   
            if (isActive)
			{
				isTriggered = true;
				actualTime = waitTime;
			}

			isActive = false;
        }
    }
}
