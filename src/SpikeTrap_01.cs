/*
 * Arms on a "Player"-tagged trigger entry, raises the spikes after triggerTime by animating and
 * making the child DamageTrigger collider a trigger, then lowers them after a further spikeTime so
 * the trap can fire again.
 */
using UnityEngine;

public class SpikeTrap_01 : MonoBehaviour {

    public float triggerTime = 0.2f;
    public float spikeTime = 2.0f;

    private float actualTime;
    private bool isTriggered;

    private Animator anim;
    private Transform damageTrigger;

	void Awake () 
    {
        anim = this.transform.FindChild("Graphics").GetComponent<Animator>();
        damageTrigger = this.transform.FindChild("Graphics").FindChild("DamageTrigger").transform;
	}
	
	void Update ()
    {
        if (isTriggered)
        {
            TriggeredLife();
        }
	}

    void TriggeredLife()
    {
        actualTime -= Time.deltaTime;
        if (actualTime <= 0)
        {
            anim.SetBool("Triggered", true);
            damageTrigger.GetComponent<Collider2D>().isTrigger = true;
        }
        // actualTime keeps falling below zero, so with the defaults spikes rise 0.2 s after entry
        // and retract at 2.2 s.
        if (actualTime <= -spikeTime)
        {
            anim.SetBool("Triggered", false);
            isTriggered = false;
            damageTrigger.GetComponent<Collider2D>().isTrigger = false;
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // While armed, re-entry does not restart the countdown.
        if (col.tag == "Player" && !isTriggered)
        {
            isTriggered = true;
            actualTime = triggerTime;
        }
    }
}
