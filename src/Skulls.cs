/*
 * Plays sfx_01 on each 2D collision and lowers the AudioSource volume by 0.25 each time. Once the
 * volume reaches zero, the source is removed and later collisions stay silent.
 */
using UnityEngine;

public class Skulls : MonoBehaviour
{

    public AudioClip sfx_01;
    private bool playSound = true;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (playSound)
        {
            GetComponent<AudioSource>().clip = sfx_01;
            GetComponent<AudioSource>().Play();
            // Starting from volume 1, the fourth hit brings it to 0.
            GetComponent<AudioSource>().volume = GetComponent<AudioSource>().volume - 0.25f;
            if (GetComponent<AudioSource>().volume <= 0)
            {
                Destroy(GetComponent<AudioSource>());
                playSound = false;
            }
        }
    }
}
