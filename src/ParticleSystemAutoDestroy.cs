/*
 * Destroys a particle effect's object once it has no live particles and its run time has passed.
 * It can also detach and stop the effect when asked through OnDestroyCustom.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ParticleSystemAutoDestroy : MonoBehaviour, IDetachOnDestroy {

    private ParticleSystem ps;

    [FormerlySerializedAs("lifeTime")]
    public float autoDestructionDelay = 0f;

    private float actualLifeTime;

	public bool detachUponDestruction;

	// Use this for initialization
	public void Start () {
        ps = GetComponent<ParticleSystem>();
    }

    public void Update()
    {
        actualLifeTime += Time.deltaTime;
        // With a duration of 2 and a delay of 0.5, destruction comes no sooner than 2.5 seconds
        // and waits for the last particle. Without a ParticleSystem, ps is null and the object
        // stays.
        if (ps && ps.particleCount == 0 && actualLifeTime >= ps.duration + autoDestructionDelay)
        {
            Destroy(gameObject);
        }
    }

	public void OnDestroyCustom() {
		if (detachUponDestruction && ps) {
			gameObject.transform.SetParent (null);
			ps.Stop (true);
		}
	}
}
