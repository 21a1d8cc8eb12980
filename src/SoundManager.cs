/*
 * Plays named sound triggers loaded from a text file. PlayTrigger applies a trigger's limit,
 * chance, pitch range and delay, and picks one of its clips at random. playSingleSound plays the
 * clip on an idle cached AudioSource, or adds a new one to this GameObject. LateUpdate plays
 * queued delayed sounds and runs continuous start/loop/end sequences. A sequence fades out unless
 * PlayContinuousSequence renews it every frame. Volume combines a curved user setting, the game
 * volume and distance from listenerPosition.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class SoundManager : MonoBehaviour
{
    public bool soundDisabled = false;

    /// <summary>
    /// Filled by LoadTriggers, keyed by trigger name; a lookup of an unknown name throws.
    /// </summary>
    public Dictionary<string, SoundTrigger> triggers = new Dictionary<string, SoundTrigger>();

    /// <summary>
    /// Every AudioSource this manager creates, grouped by clip, so idle ones can be reused and
    /// playing ones counted against trigger limits.
    /// </summary>
    public Dictionary<AudioClip, List<AudioSource>> SingleInstancesCache = new Dictionary<AudioClip, List<AudioSource>>();
    /// <summary>
    /// Keyed by the caller's source object, one running sequence per source.
    /// </summary>
    private Dictionary<object, ContinuousSoundSequence> continuousSounds = new Dictionary<object, ContinuousSoundSequence>();
    /// <summary>
    /// Reused scratch array of keys. It grows to the key count but never shrinks, and is nulled
    /// before and after each frame's pass.
    /// </summary>
    private object[] continuousSoundsKeys = new object[1];
    /// <summary>
    /// Counts the AudioSource components added by playSingleSound.
    /// </summary>
    private int soundEffectInstancesCount;


    /// <summary>
    /// start, loop and end are trigger names. isSustained must be set again every frame or the loop
    /// fades out.
    /// </summary>
    public class ContinuousSoundSequence
    {
        public string start;
        public string loop;
        public string end;
        public AudioSource startInstance;
        public AudioSource loopInstance;
        public AudioSource endInstance;
        public bool isSustained;
        public float fadeInTimer;
        public float fadeOutTimer;
        public Vector3 position;


        public ContinuousSoundSequence(string start, string loop, string end)
        {
            // New sequences begin sustained.
            isSustained = true;
            this.start = start;
            this.loop = loop;
            this.end = end;
        }
    }
    /// <summary>
    /// Stored by value, so a changed copy must be written back into delayedSounds.
    /// </summary>
    struct PlaySoundDelayed
    {
        public float time;
        public AudioClip effect;
        public float volume;
        public float pitch;

    }
    List<PlaySoundDelayed> delayedSounds = new List<PlaySoundDelayed>();
    /// <summary>
    /// User setting in the range 0 to 1, mapped through the curve in getFinalVolume.
    /// </summary>
    float userSoundVolume = 0.5f;
    float gameSoundVolume = 1;

    static SoundManager instance;
    public static SoundManager FindInstance()
    {
        // Holds whichever instance ran Awake last.
        return instance;
    }

    public float GameVolume
    {
        get { return gameSoundVolume; }
        set { gameSoundVolume = value; }
    }

    void Awake()
    {
        if (instance != null)
        {
            // A second instance is logged and then replaces the first.
            Debug.LogError("instance != null");
        }

        instance = this;
    }

    public Vector3 listenerPosition;

    public void LateUpdate()
    {
        if (soundDisabled)
        {
            return;
        }

        float finalVolume = getFinalVolume();

        for (int i = 0; i < delayedSounds.Count; i++)
        {
            PlaySoundDelayed delayedSound = delayedSounds[i];
            // Works on a copy of the struct; the updated timer is written back below.
            delayedSound.time -= Time.deltaTime;

            if (delayedSound.time <= 0)
            {
                // Delayed sounds always play unlooped; their volume was already scaled by the
                // trigger when queued.
                playSingleSound(delayedSound.effect, delayedSound.volume, delayedSound.pitch, false);
                delayedSounds.RemoveAt(i);
                // Steps back after RemoveAt so the element that slid into slot i is not skipped.
                i--;
            }
            else
            {
                delayedSounds[i] = delayedSound;
            }
        }

        if (continuousSounds.Keys.Count > continuousSoundsKeys.Length)
        {
            continuousSoundsKeys = new object[continuousSounds.Keys.Count];


        }

        for (int i = 0; i < continuousSoundsKeys.Length; i++)
        {
            continuousSoundsKeys[i] = null;
        }

        // Iterating over a copy of the keys lets finished sequences be removed from the dictionary
        // inside the loop.
        continuousSounds.Keys.CopyTo(continuousSoundsKeys, 0);

        foreach (object key in continuousSoundsKeys)
        {
            if (key == null) continue;

            ContinuousSoundSequence sequence = continuousSounds[key];
            SoundTrigger loopTrigger = triggers[sequence.loop];

            sequence.fadeInTimer += Time.deltaTime;
            // fadeInTimer is clamped to the loop trigger's fadeIn.
            if (sequence.fadeInTimer > loopTrigger.fadeIn)
            {
                sequence.fadeInTimer = loopTrigger.fadeIn;
            }

            //if start, loop and end instances are all null, play them
            if (sequence.startInstance == null && sequence.loopInstance == null && sequence.endInstance == null)
            {
                // First frame: the start and loop triggers both begin at the positional volume.
                float finalStartVolume = GetVolumeFromPosition(sequence.position) * finalVolume;
                sequence.startInstance = PlayTrigger(sequence.start, finalStartVolume);
                sequence.loopInstance = PlayTrigger(sequence.loop, finalStartVolume);
            }
            else if (sequence.loopInstance != null)
            {
                //fade in
                if (sequence.isSustained && sequence.endInstance == null)
                {
                    // The loop ramps linearly up to full volume while sustained.
                    sequence.loopInstance.volume = loopTrigger.volume * GetVolumeFromPosition(sequence.position) * finalVolume * sequence.fadeInTimer / loopTrigger.fadeIn;
                }

                // fade out
                if (!sequence.isSustained || sequence.endInstance != null)
                {
                    // The end sound is started once, on the first fade-out frame.
                    if (sequence.fadeOutTimer == 0 && sequence.end != null)
                    {
                        sequence.endInstance = PlayTrigger(sequence.end, GetVolumeFromPosition(sequence.position) * finalVolume);
                    }

                    //hacky - in case it's not fully faded in
                    if (sequence.fadeOutTimer == 0)
                    {
                        if (sequence.fadeInTimer < loopTrigger.fadeIn)
                        {
                            // If the fade-in was cut short, the fade-out starts part way so the
                            // volume does not jump. Example: fadeIn 1, 0.25 elapsed, fadeOut 2
                            // gives a start of 1.5, which is 25 % volume.
                            sequence.fadeOutTimer = (1 - (sequence.fadeInTimer / loopTrigger.fadeIn)) * loopTrigger.fadeOut;
                        }
                    }
                    sequence.fadeOutTimer += Time.deltaTime;
                    if (sequence.fadeOutTimer >= loopTrigger.fadeOut)
                    {
                        sequence.fadeOutTimer = loopTrigger.fadeOut;
                    }

                    // Volume falls linearly from full to zero over fadeOut.
                    sequence.loopInstance.volume = loopTrigger.volume * GetVolumeFromPosition(sequence.position) * finalVolume * (1 - (sequence.fadeOutTimer / loopTrigger.fadeOut));

                    if (sequence.fadeOutTimer >= loopTrigger.fadeOut)
                    {
                        sequence.loopInstance.Stop();
                        sequence.loopInstance = null;
                    }
                }
            }

            // A sequence is removed once its loop has faded out, after its end sound, if any, was
            // tried, or once its loop failed to start.
            if (sequence.loopInstance == null)
            {
                if (sequence.fadeInTimer >= loopTrigger.fadeIn && sequence.loopInstance == null)
                {
                    sequence.endInstance = null;
                    sequence.startInstance = null;
                    sequence.loopInstance = null;
                    sequence.fadeInTimer = 0;
                    sequence.fadeOutTimer = 0;
                    // Removal while looping is allowed because the loop runs over the copied key
                    // array.
                    continuousSounds.Remove(key);
                }
            }
        }

        foreach (object key in continuousSounds.Keys)
        {
            if (key != null)
            {
                // Cleared after each frame; PlayContinuousSequence must set it again by the next
                // LateUpdate for the loop to keep playing.
                continuousSounds[key].isSustained = false;
            }
        }
        for (int i = 0; i < continuousSoundsKeys.Length; i++)
        {
            continuousSoundsKeys[i] = null;
        }
    }

    /// <summary>
    /// For a source with no entry, the given sequence is stored. For an existing source, only that
    /// entry's isSustained is set again.
    /// </summary>
    public void PlayContinuousSequence(object source, ContinuousSoundSequence sequence, Vector3 position)
    {
        sequence.position = position;

        if (continuousSounds.ContainsKey(source))
        {
            continuousSounds[source].isSustained = true;
        }
        else
        {
            continuousSounds[source] = sequence;
        }
    }

    public AudioSource PlayTrigger(string triggerName, Vector3 sourcePosition)
    {
        // Scales the base volume by distance from listenerPosition.
        return PlayTrigger(triggerName, GetVolumeFromPosition(sourcePosition) * getFinalVolume());
    }

    private float GetVolumeFromPosition(Vector3 sourcePosition)
    {
        float innerRange = 5;
        float outerRange = 8;
        // Full volume within 5 units, a linear fall to silence between 5 and 8, and silence
        // beyond. Example: distance 6.5 gives (8 - 6.5) / 3 = 0.5.
        float dist = (sourcePosition - listenerPosition).magnitude;
        if (dist < innerRange)
        {
            return 1f;
        }
        else if (dist < outerRange)
        {
            return (outerRange - dist) / (outerRange - innerRange);
        }
        else
        {
            return 0f;
        }
    }

    public AudioSource PlayTrigger(string triggerName)
    { 
        return PlayTrigger(triggerName, getFinalVolume());
    }


    public AudioSource PlayTrigger(string triggerName, float volume)
    {
        // A null name plays nothing; this covers continuous sequences without a start or end
        // trigger.
        if (triggerName == null) return null;


        SoundTrigger trigger = triggers[triggerName];

        int soundsPlayed = 0;

        // A limit of -1 means unlimited. Otherwise, clips of this trigger still playing on any
        // cached source count toward the limit.
        if (trigger.limit != -1)
        {
            foreach (AudioClip clip in trigger.effects)
            {
                if (SingleInstancesCache.ContainsKey(clip))
                {
                    foreach (AudioSource audioSource in SingleInstancesCache[clip])
                    {
                        if (audioSource.isPlaying)
                        {
                            soundsPlayed++;
                        }
                    }
                }
            }
            if (soundsPlayed >= trigger.limit)
            {
                return null;
            }
        }

        if (trigger.chance < 1)
        {
            // A chance below 1 is the probability that the sound plays at all.
            if (Random.Range(0f, 1f) > trigger.chance)
            {
                return null;
            }
        }

        float pitch = trigger.pitch;

        // A non-zero pitch range replaces the fixed pitch with a uniform random value between
        // pitchMin and pitchMax.
        if (trigger.pitchMin != 0 || trigger.pitchMax != 0)
        {
            pitch = (trigger.pitchMax - trigger.pitchMin) * Random.Range(0f, 1f) + trigger.pitchMin;
        }

        AudioClip clipToPlay = trigger.effects[Random.Range(0, trigger.effects.Count)];

        if (trigger.delayMin != 0 || trigger.delayMax != 0)
        {
            // A delay drawn from the range queues the clip for LateUpdate and returns null, so no
            // AudioSource is handed back.
            float delay = (trigger.delayMax - trigger.delayMin) * Random.Range(0f, 1f) + trigger.delayMin;
            if (delay != 0)
            {
                PlaySoundDelayed delayedSound = new PlaySoundDelayed();
                delayedSound.time = delay;
                delayedSound.effect = clipToPlay;
                delayedSound.volume = trigger.volume * volume;
                delayedSound.pitch = pitch;
                delayedSounds.Add(delayedSound);

                return null;
            }
        }

        // The trigger's own volume multiplies the volume passed in.
        return playSingleSound(clipToPlay, trigger.volume * volume, pitch, trigger.isLooped);
    }

    public float getFinalVolume()
    {
        // An exponential curve of the user setting: 1 gives 1, 0.5 gives 0.6^5 ≈ 0.078, and 0 is
        // forced to silence below.
        float actualVolume = (float)System.Math.Pow(0.6f, 10 - userSoundVolume * 10);
        if (userSoundVolume == 0)
        {
            actualVolume = 0;
        }

        return actualVolume * gameSoundVolume;
    }
    public AudioSource playSingleSound(AudioClip soundEffect, float volume, float pitch, bool isLooped)
    {
        if (soundDisabled)
        {
            return null;
        }

        if (float.IsNaN(volume))
        {
            // A NaN volume is rejected before any AudioSource is touched.
            throw new System.Exception();
        }

        List<AudioSource> instances;

        if (!SingleInstancesCache.ContainsKey(soundEffect))
        {
            instances = new List<AudioSource>(10);
            SingleInstancesCache[soundEffect] = instances;
        }
        else
        {
            instances = SingleInstancesCache[soundEffect];

            for (int i = 0; i < instances.Count; i++)
            {
                AudioSource cachedInstance = instances[i];
                // A reused source keeps the clip and loop setting it was created with.
                if (!cachedInstance.isPlaying)
                {
                    cachedInstance.volume = volume;
                    cachedInstance.pitch = pitch;
                    cachedInstance.Play();
                    return cachedInstance;
                }
            }
        }

        // With no idle source, a new AudioSource is added to this GameObject and cached under its
        // clip.
        AudioSource ret = gameObject.AddComponent<AudioSource>();
        ret.clip = soundEffect;
        SingleInstancesCache[soundEffect].Add(ret);
        ret.loop = isLooped;
        ret.volume = volume;
        ret.pitch = pitch;
        ret.Play();

        soundEffectInstancesCount++;

        return ret;
    }

    public void LoadTriggers()
    {
        // Reads a plain text file from a path relative to the working directory.
        StreamReader triggerReader = new StreamReader("Content/assets/triggers.txt");
        SoundTrigger actualTrigger = null;
        while (!triggerReader.EndOfStream)
        {
            string line = triggerReader.ReadLine();

            // All spaces and tabs are removed, so a value cannot contain spaces, including trigger
            // names.
            line = line.Replace(" ", string.Empty);
            line = line.Replace("\t", string.Empty);

            // Only lines containing '=' are parsed; a value is the text after the first '='.
            if (!line.Contains('='))
            {
                continue;
            }

            string[] parameter = line.Split('=');
            if (parameter[0].Equals("Trigger"))
            {
                actualTrigger = new SoundTrigger();
                // "Trigger=Name" starts a new trigger, and later keys fill the most recent one. A
                // repeated name replaces the earlier trigger.
                triggers[parameter[1]] = actualTrigger;

                if (parameter[1].Contains("Loop"))
                {
                    // Names containing "Loop" are played with AudioSource.loop enabled.
                    actualTrigger.isLooped = true;
                }
            }
            if (parameter[0].Equals("Pitch"))
            {
                // Invariant culture makes '.' the decimal separator on every system locale.
                actualTrigger.pitch = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("Volume"))
            {
                actualTrigger.volume = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("FadeIn"))
            {
                actualTrigger.fadeIn = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("FadeOut"))
            {
                actualTrigger.fadeOut = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("DelayMin"))
            {
                actualTrigger.delayMin = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("DelayMax"))
            {
                actualTrigger.delayMax = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("PitchMin"))
            {
                actualTrigger.pitchMin = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("PitchMax"))
            {
                actualTrigger.pitchMax = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("Limit"))
            {
                // Parsed as a float and truncated, so "2.9" gives 2.
                actualTrigger.limit = (int)float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameter[0].Equals("Chance"))
            {
                actualTrigger.chance = float.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        triggerReader.Close();
    }

    public string DebugPlayedSounds()
    {
        string ret = string.Empty;
        foreach (AudioClip clip in SingleInstancesCache.Keys)
        {
            foreach (AudioSource audioSource in SingleInstancesCache[clip])
            {
                if (audioSource.isPlaying)
                {
                    // One line per playing source, giving its volume and clip name.
                    ret += audioSource.volume + " " + clip.name + "\n";
                }
            }
        }
        return ret;
    }
}
