/*
 * Pressing 1 plays both clips at once through the attached AudioSource, because PlayOneShot lets
 * sounds overlap.
 */
using UnityEngine;

public class AudioTest : MonoBehaviour
{
    public AudioClip clip1;

    public AudioClip clip2;

    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown("1"))
        {
            AudioSource component = GetComponent<AudioSource>();
            component.PlayOneShot(clip1);
            component.PlayOneShot(clip2);
        }
    }
}
