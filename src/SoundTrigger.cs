/*
 * Spawns a one-shot 3D sound from a copy of the shared audio source prefab. The sound uses a
 * random clip from the effects list and can be skipped by a chance roll. The sound object is
 * either placed at a transform's position or parented to it. Volume is scaled by the user's sound
 * setting, and pitch is either fixed or drawn from a range.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour {

    public bool isLooped;

    public float delayMin;
    public float delayMax;

    public float pitchMin;
    public float pitchMax;

    public System.Collections.Generic.List<AudioClip> effects = new System.Collections.Generic.List<AudioClip>();

    public float pitch = 1.0f;

    public float volume = 1.0f;

    public float fadeIn = 0.5f;
    public float fadeOut = 0.5f;
    
    public int limit = -1;

    public float chance = 1f;

    public AudioSource Play(Transform sourceTransform, bool attachToTransform = false)
    {
        // A chance of 1 or more never skips; below that, a roll above chance returns null, so
        // callers must handle a null source. For example, chance 0.25 and a roll of 0.6 skip the
        // sound.
        if (this.chance < 1f)
        {
            if (Random.Range(0f, 1f) > this.chance)
            {
                return null;
            }
        }
        // The int overload of Random.Range excludes its upper bound, so any index from 0 to
        // Count-1 can be picked; effects must hold at least one clip.
        AudioClip audioClip = this.effects[Random.Range(0, this.effects.Count)];
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(PrefabReference.GetInstance().audioSourcePrefab);
        gameObject.name = audioClip.name;
        if (!attachToTransform)
        {
            gameObject.transform.position = sourceTransform.position;
        }
        else
        {
            // With worldPositionStays false the sound sits at the parent's local origin and moves
            // with it.
            gameObject.transform.SetParent(sourceTransform, false);
        }
        AudioSource component = gameObject.GetComponent<AudioSource>();
        component.spatialBlend = 1f;
        component.clip = audioClip;
        component.volume = this.volume * GameOptions.FindInstance().userSoundModifier;
        component.pitch = this.pitch;
        // Any nonzero bound switches to a random pitch in [pitchMin, pitchMax], overriding pitch;
        // for example, 0.9 and 1.1 with a roll of 0.5 give 1.0.
        if (this.pitchMin != 0f || this.pitchMax != 0f)
        {
            component.pitch = (this.pitchMax - this.pitchMin) * UnityEngine.Random.Range(0f, 1f) + this.pitchMin;
        }
        component.Play();
        gameObject.AddComponent<DestroyAfterSoundPlayed>();
        return component;
    }
}
