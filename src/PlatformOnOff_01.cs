/*
 * A platform that cycles on its own, with no trigger. It is shown, warns, hides with its collider
 * off, then reappears.
 */
using UnityEngine;

public class PlatformOnOff_01 : MonoBehaviour {

    private float life;

    public float showTime = 2.5f;
    public float warningTime = 0.5f;
    public float hideTime = 2.0f;

    private Animator anim;
    public float delayTime;

	void Awake () {
        anim = transform.FindChild("Graphics").GetComponent<Animator>();
    }

    void Start () {
        // delayTime offsets only the first cycle; later cycles reset to showTime alone.
        life = showTime + delayTime;
    }

    void Update()
    {
        life -= Time.deltaTime;

        if (life <= warningTime)
        {
            anim.SetBool("Warning", true);
        }
        if (life <= 0)
        {
            anim.SetBool("Hide", true);
            anim.SetBool("Warning", false);
            GetComponent<Collider2D>().enabled = false;
        }
        // With the defaults, the warning starts after 2 s, the platform is hidden from 2.5 s to
        // 4.5 s, and the cycle repeats every 4.5 s.
        if(life <= -hideTime)
        {
            anim.SetBool("Warning", false);
            anim.SetBool("Hide", false);
            life = showTime;
            GetComponent<Collider2D>().enabled = true;
        }   
    }

}
