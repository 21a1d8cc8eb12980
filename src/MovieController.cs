/*
 * Loops the MovieTexture shown on this object's RawImage, restarting it whenever it stops, and
 * stops it when the object is disabled.
 */
using UnityEngine;

public class MovieController : MonoBehaviour {

	private MovieTexture movie;
	private AudioSource myAudioSource;
	public float playbackSpeed = 1f;

	void Awake () {
		movie = (MovieTexture)GetComponent<UnityEngine.UI.RawImage>().mainTexture;
	}

	void Start(){
		// At any speed other than 1, the movie's audio plays through an added looping AudioSource
		// pitched to playbackSpeed.
		if(playbackSpeed!=1f){
			myAudioSource = gameObject.AddComponent<AudioSource>();
			myAudioSource.clip = movie.audioClip;
			myAudioSource.pitch = playbackSpeed;
			myAudioSource.loop = true;
			movie.Play();
			movie.loop = true;
			myAudioSource.Play();
		}
	}

	void Update(){
		if(!movie.isPlaying){
			movie.Play();
			movie.loop = true;
		}
	} 

	void OnDisable(){
		if(movie.isPlaying){
			movie.Stop();
		}
	}
}
