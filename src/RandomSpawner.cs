/*
 * Spawns up to objectsInside random prefabs at random spawn points, one each time the timer runs
 * out. When the count reaches zero, it hides the indicators and emits removeParticle once.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomSpawner : MonoBehaviour
{
    public float timer = 3f;

    public Animator animator;

    public List<GameObject> prefabs;

    private float startTimer;

    public Transform spawnPoint;

    public List<Transform> spawnsList;

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("enemiesInside")]
    public int objectsInside = 10;

    public ParticleSystem spawnParticle;

    public List<GameObject> indicators;

    public ParticleSystem removeParticle;

    public Transform particlePoint;

    private bool hasInstantiatedParticles;

    private void Start()
    {
        startTimer = timer;
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0f && objectsInside > 0)
        {
            // Random.value lies in [0, 1], so with a starting timer of 3 the next spawn comes 3 to
            // 5 s later.
            timer = Random.value * 2f + startTimer;
            if ((bool)(Object)animator)
            {
                animator.SetTrigger("Spawn");
            }
            // An empty spawnsList or prefabs list makes index 0 out of range and throws.
            Vector3 position = spawnsList[Random.Range(0, spawnsList.Count)].position;
            Object.Instantiate(prefabs[Random.Range(0, prefabs.Count)], position, Quaternion.identity);
            if ((bool)(Object)spawnParticle)
            {
                Object.Instantiate(spawnParticle, position, Quaternion.identity);
            }
            objectsInside--;
        }
        // Indicators are switched off on every frame from then on. hasInstantiatedParticles keeps
        // the particle to one spawn. With no indicators, neither happens.
        if (objectsInside == 0 && indicators.Count > 0)
        {
            foreach (GameObject indicator in indicators)
            {
                indicator.SetActive(false);
            }
            if (!hasInstantiatedParticles)
            {
                Object.Instantiate(removeParticle, particlePoint.position, Quaternion.identity);
                hasInstantiatedParticles = true;
            }
        }
    }
}
