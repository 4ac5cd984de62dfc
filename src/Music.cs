/*
 * Holds the shared playback clock for a chart. It is a lazily created ScriptableObject singleton
 * wrapping an AudioSource and a VideoPlayer handed in through InitMusic. SetupMusic loads a
 * bundle's sheet and clip, derives bar, beat and 64th-note durations from BPM and meter, and
 * recomputes the static pixel heights. The time and height conversions therefore depend on
 * SetupMusic having run. Play, pause and stop drive audio and video together and raise events,
 * which ClearMusic drops.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using Lordetra;

public class Music : ScriptableObject
{
    public MusicSheet sheet { get; private set; }
    public bool isSetMusic { get; private set; }

    public AudioSource audio;
    public VideoPlayer video;

    private static Music instance;
    public static Music Instance
    {
        get
        {
            // Created on first access with CreateInstance, so it exists only in memory and is
            // never loaded from an asset.
            if (instance == null)
            {
                instance = ScriptableObject.CreateInstance<Music>();
            }

            return instance;
        }
    }

    public int bpm;
    public int beatMeter;
    public int keyCount;
    public double offsetMillSec;
    public double maxTime;

    /// <summary>
    /// These hold durations, not rates: seconds per bar, per beat and per 64th of a bar (the
    /// MilliSec set is the same in milliseconds).
    /// </summary>
    public double barPerSec;
    public double beatPerSec;
    public double notePerSec;

    public double barPerMilliSec;
    public double beatPerMilliSec;
    public double notePerMilliSec;


    public readonly static float FIXED_BAR_WIDTH = 500f;
    public readonly static float FIXED_BAR_HEIGHT = 1280f;
    /// <summary>
    /// One beat is a quarter of the fixed 1280-unit bar.
    /// </summary>
    public readonly static float FIXED_BEAT_HEIGHT = FIXED_BAR_HEIGHT / 4f;

    public static float SCREEN_RATIO { get; private set; }
    public static float BAR_HEIGHT { get; private set; }
    public static float BEAT_HEIGHT { get; private set; }
    /// <summary>
    /// Fixed 80 ms that currentMilliSec subtracts on top of the user's own sync offset.
    /// </summary>
    public readonly static double SYNC_MILLISEC = 80f;
    public readonly static int FIXED_SYNC_SAMPLE = 3749;
    /// <summary>
    /// Seconds of lead-in subtracted from the audio clock; while it is above zero and the audio
    /// sits at 0, song time reads negative.
    /// </summary>
    public float startDelayTime = 0f;

    public bool isPlaying
    {
        get
        {
            return audio.isPlaying;
        }
    }

    public bool isPlayingSelf { get; private set; }
    public double currentSec
    {
        get
        {
            return audio.time - startDelayTime;
        }
    }

    public double currentMilliSec
    {
        get
        {
            // Audio seconds minus the lead-in, in milliseconds, minus the fixed and user sync; for
            // example, audio 3.0 s, delay 0 and user sync 20 give 3000 - 100 = 2900.
            return (((audio.time - startDelayTime)) * 1000d - (SYNC_MILLISEC + User.SyncMilliSec));
        }
    }

    public double endMilliSec
    {
        get
        {
            return (audio.clip.length * 1000d);
        }
    }

    public int currentSample
    {
        get
        {
            // The lead-in is converted to samples at the clip's frequency before subtracting, so
            // this can be negative during the countdown.
            return audio.timeSamples - (int)(startDelayTime * frequency);
        }
    }

    public int frequency
    {
        get
        {
            return audio.clip.frequency;
        }
    }

    public int maxSample
    {
        get
        {
            return audio.clip.samples;
        }
    }

    public event Action onPlayMusic;
    public event Action onPauseMusic;
    public event Action onStopMusic;

    public void InitMusic(AudioSource audio, VideoPlayer video)
    {
        this.audio = audio;
        this.video = video;
    }

    public void SetupMusic(MusicBundle bundle)
    {
        this.sheet = bundle.sheet;
        // Without an AudioSource the clip is not assigned, but maxTime below still reads the
        // bundle's clip.
        if (this.audio != null)
        {
            this.audio.clip = bundle.audioClip;
        }

        this.bpm = bundle.info.bpm;
        // Both enums are offset: key value 0 means four keys and beat-meter value 0 means three
        // beats.
        this.keyCount = (int)sheet.key + 4;
        this.beatMeter = (int)bundle.info.beatMeter + 3;
        this.maxTime = bundle.audioClip.length;

        // Seconds per bar = beats per bar / beats per second; at 120 BPM in 4 beats this is 2 s
        // per bar, 0.5 s per beat and 2000 / 64 = 31.25 ms per 64th.
        this.barPerSec = this.beatMeter / (this.bpm / 60d);
        this.barPerMilliSec = this.barPerSec * 1000d;
        this.beatPerSec = this.barPerSec / this.beatMeter;
        this.beatPerMilliSec = this.barPerMilliSec / this.beatMeter;
        this.notePerSec = this.barPerSec / 64d;
        this.notePerMilliSec = this.barPerMilliSec / 64d;

        // Must follow the lines above because it reads bpm and beatMeter.
        CalculateSize();

        if (bundle is PlayMusicBundle)
        {
            PlayMusicBundle music = bundle as PlayMusicBundle;         
            // A negative hiddenIndex selects the original video; any other value indexes the
            // hidden list.
            this.video.url = (music.hiddenIndex < 0) ? music.original.videoUrl : music.hidden[music.hiddenIndex].videoUrl;
            this.video.time = 0f;
            this.video.Prepare();
        }

        isSetMusic = true;
    }

    public void ClearMusic()
    {
        if(video != null)
        {
            this.video.url = string.Empty;
        }

        if(audio != null)
        {
            this.audio.clip = null;
        }

        onPlayMusic = null;
        onPauseMusic = null;
        onStopMusic = null;

        sheet = null;
        isSetMusic = false;
    }

    public void OnPlayMusic()
    {
        // At sample 0 both tracks start from the beginning. Past that point the method toggles: a
        // playing track pauses, and a paused one resumes.
        if (audio.timeSamples <= 0f)
        {          
            this.video.Play();
            this.audio.Play();
            this.isPlayingSelf = true;

            if(onPlayMusic != null)
            {
                onPlayMusic();
            }

            return;
        }

        if (this.audio.isPlaying)
        {
            this.OnPauseMusic();
        }
        else
        {
            this.video.Play();
            // At time 0 Play restarts the clip; otherwise UnPause continues from where it was
            // paused.
            if (this.audio.time <= 0f)
            {
                this.audio.Play();
            }
            else
            {
                this.audio.UnPause();
            }

            this.isPlayingSelf = true;

            if (onPlayMusic != null)
            {
                onPlayMusic();
            }
        }
    }

    public void OnPauseMusic()
    {
        this.video.Pause();
        this.audio.Pause();
        this.isPlayingSelf = false;

        if(onPauseMusic != null)
        {
            onPauseMusic();
        }
    }

    public void OnStopMusic()
    {
        // Both are rewound before stopping, so the next OnPlayMusic takes the start-from-zero
        // branch.
        this.video.time = 0f;
        this.audio.time = 0f;
        this.video.Pause();
        this.audio.Stop();
        this.isPlayingSelf = false;

        if(onStopMusic != null)
        {
            onStopMusic();
        }
    }

    public void OnChangeMusicSlide(float value)
    {
        if (!isSetMusic)
            return;
        // Value is a fraction of the clip length. The video is placed 0.2 s ahead; for example,
        // 0.5 of 180 s puts audio at 90 s and video at 90.2 s.
        this.video.time = (float)(this.maxTime * value) + 0.2f;
        this.audio.time = (float)(this.maxTime * value);
    }

    public void CalculateSize()
    {
        // Screen height relative to 1080; for example, 1.0 on a 1080-pixel screen.
        Music.SCREEN_RATIO = (Screen.height / 1080f);
        // Beat height = 1280 × (seconds per beat × user speed) / 4; at 120 BPM and speed 1 that is
        // 1280 × 0.5 / 4 = 160, giving a 640-unit bar in 4 beats.
        Music.BEAT_HEIGHT = (float)(FIXED_BAR_HEIGHT * (60d / bpm * User.Instance.UserSpeed) / 4d);
        Music.BAR_HEIGHT = (Music.BEAT_HEIGHT * beatMeter);
    }

    public double HeightToMilliSec(float height)
    {
        // Inverse of MilliSecToHeight; it divides by the static BEAT_HEIGHT, so CalculateSize must
        // have run.
        return height * beatPerMilliSec / Music.BEAT_HEIGHT;
    }
    
    public float MilliSecToHeight(double milliSec)
    {
        // Milliseconds divided by ms per beat gives beats, times the beat height; for example,
        // 1000 ms at 500 ms per beat and height 160 gives 320.
        return (float)(milliSec / beatPerMilliSec * Music.BEAT_HEIGHT);
    }
}
