/*
 * Instantiates prefabs at spawn points once, in one of three modes chosen by the two random flags.
 * A point is used only when GameplayTools.CheckWallCollision accepts it, except in the retry
 * fallback. With both flags set no branch matches and nothing is created, yet the spawner still
 * counts as done.
 */
using UnityEngine;

public class DependentObjectSpawnerOnStart : MonoBehaviour
{
  public GameObject[] objectsToSpawnsPrefabs;
  public Transform[] spawnPointsTransforms;

  public bool randomPlace;
  public bool randomObject;
  
  public float minimumDistanceToWall = 2;

  /// <summary>
  /// Lets an earlier external call to Spawn stop Start from spawning a second time.
  /// </summary>
  private bool alreadySpawned;

  private void Start()
  {
    if (!alreadySpawned)
    {
      Spawn();
    }
  }

  public void Spawn()
  {
    if (!randomObject && !randomPlace)
    {
      // prefab[0] -> spawn[0], prefab[1] -> spawn[1]

      for (int i = 0; i < objectsToSpawnsPrefabs.Length; i++)
      {
        // Pairs prefabs and points by index, so spawnPointsTransforms needs at least as many
        // entries as the prefab array.
        if (GameplayTools.CheckWallCollision(spawnPointsTransforms[i], minimumDistanceToWall))
        {
          Instantiate(objectsToSpawnsPrefabs[i], spawnPointsTransforms[i].position, Quaternion.identity);
        }
      }
    }
    else if (randomObject && !randomPlace)
    {
      // all spawns prefab[random]

      foreach (Transform spawnPT in spawnPointsTransforms)
      {
        if (GameplayTools.CheckWallCollision(spawnPT, minimumDistanceToWall))
        {
          // Each point rolls its own prefab independently, so a prefab can repeat or never appear.
          Instantiate(objectsToSpawnsPrefabs[Random.Range(0, objectsToSpawnsPrefabs.Length)],
            spawnPT.position,
            Quaternion.identity);
        }
      }
    }
    else if (!randomObject && randomPlace)
    {
      // all prefabs - random spawn
      // the collisions checks are to avoid spawn points inside colliders

      foreach (GameObject prefab in objectsToSpawnsPrefabs)
      {
        // Each prefab picks a random point, and several prefabs can land on the same point.
        int idRandomSpawnPoint = Random.Range(0, spawnPointsTransforms.Length);
        if (GameplayTools.CheckWallCollision(spawnPointsTransforms[idRandomSpawnPoint], minimumDistanceToWall))
        {
          Instantiate(prefab,
            spawnPointsTransforms[idRandomSpawnPoint].position,
            Quaternion.identity);

        }
        else
        {
          // While the random transform has collision, look again
          int debug = 0;
          // Rerolls up to 100 times; when the limit is reached, the prefab is still placed at the
          // last point picked.
          while (!GameplayTools.CheckWallCollision(spawnPointsTransforms[idRandomSpawnPoint], minimumDistanceToWall) && debug < 100)
          {
            idRandomSpawnPoint = Random.Range(0, spawnPointsTransforms.Length);
            debug++;
            if (debug == 99)
            {
              Debug.Log(debug);
            }
          }

          Instantiate(prefab,
            spawnPointsTransforms[idRandomSpawnPoint].position,
            Quaternion.identity);
        }
      }
    }

    alreadySpawned = true;
  }

  private void Update()
  {

  }
}
