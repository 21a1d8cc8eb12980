/*
 * Plays one of three random impact sounds on a spent shell's first collision, then goes silent.
 */
using UnityEngine;

public class AmmoShell : MonoBehaviour
{
    public AudioClip sfx_01;

    public AudioClip sfx_02;

    public AudioClip sfx_03;

    private bool playSound = true;

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (!playSound)
        {
            return;
        }

        // Random.Range with ints excludes the upper bound, so the rolls 1-3 map to the three
        // clips.
        switch (Random.Range(1, 4))
        {
            case 1:
                base.GetComponent<AudioSource>().clip = sfx_01;
                break;
            case 2:
                base.GetComponent<AudioSource>().clip = sfx_02;
                break;
            case 3:
                base.GetComponent<AudioSource>().clip = sfx_03;
                break;
        }

        base.GetComponent<AudioSource>().volume = 20f;
        base.GetComponent<AudioSource>().Play();
        // The AudioSource is removed after 0.5 s and playSound is cleared, so later bounces make
        // no sound.
        Object.Destroy(base.GetComponent<AudioSource>(), 0.5f);
        playSound = false;
    }
}
