using UnityEngine;

/// <summary>
/// Removes a one-shot sound object (SoundTrigger.Play) once its AudioSource has stopped playing.
/// </summary>
public class DestroyAfterSoundPlayed : MonoBehaviour {

    private AudioSource audioSource;

    void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    void Update() {
        if (!audioSource.isPlaying) {
            Destroy(gameObject);
        }
    }
}
