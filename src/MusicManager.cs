/*
 * Plays background music on two AudioSources: the first for menu and general music, the second for
 * boss fights. Each frame, Update serves one mode by priority: menu, then boss fight, then
 * general. Other code drives it by setting menuStatus, bossFightStatus and PlayClip. General mode
 * picks a clip from the current combo and, on a switch, continues at the same fraction of
 * playback. Boss stages hand over only when the current clip finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour {

	/// <summary>
	/// Non-None values index their clip lists at value minus one, so Stage1 uses bossFightClips[0]
	/// and menu Active uses menuClips[0].
	/// </summary>
	public enum BossFightStatus
	{
		None,
		Stage1,
		Stage2,
		Stage3
	}
	public enum MenuStatus
	{
		None,
		Active
	}
	internal BossFightStatus bossFightStatus;
	AudioSource bossFightAudioSource;

	internal MenuStatus menuStatus;
	AudioSource audioSource;

	public List<AudioClip> clips;
	public List<AudioClip> bossFightClips;
	public List<AudioClip> menuClips;
	/// <summary>
	/// playedClip is the general clip index now in use. PlayClip is a one-shot request, with -1
	/// meaning none.
	/// </summary>
	int playedClip = 0;
	public int PlayClip = -1;

	public float userMusicVolume = 1.0f;

	void Awake () {
		// The object needs at least two AudioSource components; their order decides which one
		// plays which music.
		audioSource = GetComponents<AudioSource> () [0];
		bossFightAudioSource = GetComponents<AudioSource> () [1];
	}

	void Start () {		
	}

	void Update () {
		if (menuStatus != MenuStatus.None) {
			UpdateMenu ();
		} else if (bossFightStatus != BossFightStatus.None) {
			UpdateBossFight ();
		} else {
			UpdateGeneral ();
		}
		// Once the boss fight ends, looping is turned off so the boss track finishes and stops by
		// itself.
		if (bossFightStatus == BossFightStatus.None && bossFightAudioSource.isPlaying && bossFightAudioSource.loop == true) {
			bossFightAudioSource.loop = false;
		}
	}


	void UpdateBossFight() {		
		if (audioSource.isPlaying) {
			audioSource.Stop ();
		}

		AudioClip clipToPlay = bossFightClips [(int)bossFightStatus - 1];

		// Nothing happens while the right clip is already playing.
		if (bossFightAudioSource.clip != clipToPlay || !bossFightAudioSource.isPlaying) {
			if (bossFightStatus == BossFightStatus.Stage1) {
				if (!bossFightAudioSource.isPlaying) {
					bossFightAudioSource.time = 0.0f;
					bossFightAudioSource.clip = clipToPlay;
					bossFightAudioSource.Play ();
					bossFightAudioSource.loop = true;
				}
			} else if (bossFightStatus == BossFightStatus.Stage2) {
				// Stage 2 turns off looping and waits for the stage 1 clip to end, then switches
				// to the looping stage 2 clip, so the change falls on a clip boundary.
				bossFightAudioSource.loop = false;
				if (bossFightAudioSource.clip == bossFightClips [0]) {
					if (bossFightAudioSource.time >= bossFightAudioSource.clip.length || !bossFightAudioSource.isPlaying) {
						bossFightAudioSource.time = 0.0f;
						bossFightAudioSource.clip = clipToPlay;
						bossFightAudioSource.loop = true;
						bossFightAudioSource.Play ();
					}
				}
			} else if (bossFightStatus == BossFightStatus.Stage3) {
				// Stage 3 waits for the current clip to end, plays the last clip once and returns
				// the status to None. General music then takes over on the next frame.
				bossFightAudioSource.loop = false;
				if (bossFightAudioSource.clip != bossFightClips [2]) {
					if (bossFightAudioSource.time >= bossFightAudioSource.clip.length || !bossFightAudioSource.isPlaying) {
						bossFightAudioSource.time = 0.0f;
						bossFightAudioSource.clip = clipToPlay;
						bossFightAudioSource.loop = false;
						bossFightAudioSource.Play ();
						bossFightStatus = BossFightStatus.None;
					}
				}
			}
		}
			
		if (bossFightAudioSource.isPlaying) {
			bossFightAudioSource.volume = userMusicVolume * 0.5f;
		}

		// Requesting clip 0 makes general music restart from its first clip when boss or menu mode
		// ends.
		PlayClip = 0;
	}

	void UpdateMenu() {
		AudioClip clipToPlay = menuClips [(int)menuStatus - 1];

		if (audioSource.clip != clipToPlay) {
			audioSource.time = 0.0f;
			audioSource.clip = clipToPlay;
			audioSource.Play ();
		}

		if (audioSource.isPlaying) {
			audioSource.volume = userMusicVolume * 0.5f;
		}

		PlayClip = 0;
	}

	void UpdateGeneral() {
		if (PlayClip != -1 && clips.Count > PlayClip) {
			audioSource.clip = clips [PlayClip];
			audioSource.time = 0.0f;
			audioSource.Play ();
			playedClip = PlayClip;
			PlayClip = -1;
		}
		
		// As written, volumeKoeff works out to 0.5 squared, which is 0.25, whatever the combo.
		// Volume fades by 0.3 per unscaled second toward that floor, so time scaling does not
		// affect the fade.
		float minVolume = 0.8f + Mathf.Clamp01 (GameMaster.gm.comboSystem.actualCombo / 20f) * 0.2f;
		float volumeKoeff = 0.5f + Mathf.Clamp01 (GameMaster.gm.comboSystem.actualCombo / 20f) * (0f) * 1f;
		volumeKoeff *= volumeKoeff;
		float volumeChangeSpeed = 0.3f;
		audioSource.volume = userMusicVolume * Mathf.Max (volumeKoeff, audioSource.volume - Time.unscaledDeltaTime * volumeChangeSpeed);
		// The max-combo stat is clamped to 25..50 and split into five bands.
		int combosInStageTopBorder = GameData.FindInstance ().heroStats.statsValues [(int)HeroStats.StatsNames.MaxCombo];
		if (combosInStageTopBorder < 25) {
			combosInStageTopBorder = 25;
		}
		if (combosInStageTopBorder > 50)
			combosInStageTopBorder = 50;
		// Example: a border of 30 gives a divisor of 6, and a combo of 10 gives (10+2)/6 = 2, so
		// clips[2] is chosen. The index is capped at the last clip.
		int actualScore = (GameMaster.gm.comboSystem.actualCombo + 2) / (combosInStageTopBorder / 5);

		if (actualScore >= clips.Count) {
			actualScore = clips.Count - 1;
		}

		// Coming from clip 0, the new clip starts from the beginning. Otherwise it keeps the same
		// fraction of playback: 30 s into a 60 s clip becomes 45 s into a 90 s clip.
		if (actualScore != playedClip) {
			if (playedClip == 0) {
				audioSource.clip = clips [actualScore];
				audioSource.Play ();
				playedClip = actualScore;
			} else {
				AudioClip newClip = clips [actualScore];
				float timePercentage = audioSource.time / audioSource.clip.length;
				float timeToStart = timePercentage * newClip.length;

				audioSource.clip = newClip;
				audioSource.time = timeToStart;
				audioSource.Play ();
				audioSource.time = timeToStart;
				playedClip = actualScore;
			}
		} else {
			audioSource.loop = true;
		}
	}

	/// <summary>
	/// Ends any boss fight and silences the boss source at once, instead of letting it finish.
	/// </summary>
	public void Reset() {
		bossFightStatus = BossFightStatus.None;
		bossFightAudioSource.Stop ();
	}
}
