/*
 * Scene-wide holder of player effect prefabs and particle systems, reached through a cached static
 * lookup.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class WorldPrefabReference : PrefabReference {
    private static WorldPrefabReference worldInstance = null;
    public GameObject playerMoveEffectPrefab = null;
    public GameObject playerGroundDashEffectPrefab = null;
    public GameObject playerStompDebrisEffectPrefab = null;
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the older field names.
    /// </summary>
    [FormerlySerializedAs("playerHitRockParticleSystem")]
    public ParticleSystem playerHitWallParticleSystem = null;
    [FormerlySerializedAs("playerHitGrassParticleSystem")]
    public ParticleSystem playerHitGroundParticleSystem = null;

    public static WorldPrefabReference GetInstance() {
        // The scene is searched only while nothing is cached, so a null result is retried on the
        // next call.
        if (worldInstance == null) {
            worldInstance = FindObjectOfType<WorldPrefabReference> ();
        }

        return worldInstance;
    }
}
