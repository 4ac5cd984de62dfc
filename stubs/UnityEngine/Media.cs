// Unity 엔진 대역(stand-in): 소리(AudioClip, AudioSource, AudioMixer), 애니메이션, 스프라이트와 텍스처, 파티클, 빛, 영상.
// 아무것도 그리거나 들려주지 않고, 재생 시간만 모의 시간에 맞춰 흘러간다.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        /// <summary>파일에서 길이, 샘플 수, 주파수를 읽는다(.ogg 는 NVorbis, .wav 는 헤더).</summary>
        internal static AudioClip FromFile(string path)
        {
            if (path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                reader.ReadBytes(22);
                int ch = reader.ReadInt16();
                int rate = reader.ReadInt32();
                reader.ReadBytes(6);
                int bits = reader.ReadInt16();
                int dataSize = (int)(new FileInfo(path).Length - 44);
                return Create(Path.GetFileNameWithoutExtension(path), dataSize / Math.Max(1, ch * bits / 8), ch, rate, false);
            }
            using var vorbis = new NVorbis.VorbisReader(path);
            return Create(Path.GetFileNameWithoutExtension(path), (int)vorbis.TotalSamples, vorbis.Channels, vorbis.SampleRate, false);
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float time_;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        public float time
        {
            get => time_;
            set => time_ = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
        }

        public int timeSamples
        {
            get => clip == null ? 0 : (int)(time_ * clip.frequency);
            set => time = clip == null ? 0 : (float)value / clip.frequency;
        }

        public void Play()
        {
            if (clip == null) return;
            if (!paused) time_ = isPlaying ? 0 : time_;
            isPlaying = true;
            paused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
            time_ = 0;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            isPlaying = true;
            paused = false;
        }

        /// <summary>
        /// PlayOneShot has an empty body in this stub, so nothing is played and isPlaying and time
        /// stay unchanged, whereas Unity plays the clip once over whatever the source is already
        /// playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

        internal override void OnEngineEnable()
        {
            if (playOnAwake && clip != null && !isPlaying) Play();
        }

        internal override void Tick(float deltaTime)
        {
            if (!isPlaying || clip == null) return;
            time_ += deltaTime * pitch;
            if (time_ >= clip.length)
            {
                if (loop && clip.length > 0) time_ %= clip.length;
                else Stop();
            }
        }
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>키의 값은 다음 키까지 그대로다(켜고 끄는 값의 곡선처럼).</summary>
    public sealed class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        /// <summary>
        /// Evaluate returns the value of the last key at or before the given time and holds it
        /// until the next key, whereas Unity interpolates between keys along their tangents.
        /// </summary>
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public float Evaluate(float time) => keys.Where(k => k.time <= time).Select(k => k.value).DefaultIfEmpty(keys[0].value).Last();
    }

    public sealed class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        internal readonly List<(string path, AnimationCurve curve)> activeCurves = new List<(string, AnimationCurve)>();

        public float length { get; set; } = 0.5f;
        public bool loop { get; set; }

        public void AddEvent(AnimationEvent evt) => events.Add(evt);

        /// <summary>이 대역은 GameObject 의 m_IsActive(켜고 끄기)만 움직인다.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // Any property other than m_IsActive on GameObject throws NotSupportedException in
            // this stub, unlike Unity, whose legacy SetCurve accepts other animatable properties.
            if (type != typeof(GameObject) || propertyName != "m_IsActive") throw new NotSupportedException(propertyName);
            activeCurves.Add((relativePath, curve));
        }
    }

    public sealed class AnimationState
    {
        internal AnimationClip clip;

        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public string name => clip.name;
        public float length => clip.length;
    }

    /// <summary>이름으로 재생하는 애니메이션: 자리표시 클립의 길이만큼 재생한 뒤, 시작부가 붙인 애니메이션 이벤트를 보낸다.</summary>
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        private AnimationState playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;

        public bool isPlaying => playing != null;

        /// <summary>
        /// An unknown name makes and stores an empty placeholder state here, whereas Unity's
        /// indexer gives null for a name it does not hold.
        /// </summary>
        public AnimationState this[string name] => State(name);

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            states[newName] = new AnimationState { clip = clip };
            if (this.clip == null) this.clip = clip;
        }

        private AnimationState State(string name)
        {
            if (!states.TryGetValue(name, out var state))
            {
                state = new AnimationState { clip = new AnimationClip { name = name } };
                states[name] = state;
            }
            return state;
        }

        public bool Play() => clip != null && Play(clip.name);

        /// <summary>
        /// The stub always returns true and plays a placeholder for an unknown name, unlike Unity,
        /// which returns false when no animation has that name.
        /// </summary>
        public bool Play(string animation)
        {
            if (clip == null && !states.ContainsKey(animation)) clip = State(animation).clip;
            playing = State(animation);
            playing.time = playing.speed < 0 ? playing.clip.length : 0;
            Sample(playing);
            if (playing.clip.length <= 0) Finish();
            return true;
        }

        public void Stop()
        {
            playing = null;
        }

        internal override void OnEngineEnable()
        {
            if (playAutomatically && clip != null && playing == null) Play(clip.name);
        }

        internal override void Tick(float deltaTime)
        {
            if (playing == null) return;
            var state = playing;
            float before = state.time;
            state.time += deltaTime * state.speed;
            float lo = Math.Min(before, state.time), hi = Math.Max(before, state.time);
            foreach (var e in state.clip.events.Where(e => e.time > lo && e.time <= hi || before == 0 && e.time == 0).ToArray())
                Send(e);
            if (playing != state) return;
            Sample(state);
            if (state.time >= state.clip.length || state.time < 0)
            {
                if (state.clip.loop) state.time = state.speed >= 0 ? 0 : state.clip.length;
                else Finish();
            }
        }

        private void Finish()
        {
            var state = playing;
            if (state.clip.length <= 0)
                foreach (var e in state.clip.events.ToArray()) Send(e);
            if (playing == state) playing = null;
        }

        private void Sample(AnimationState state)
        {
            float time = Math.Clamp(state.time, 0, state.clip.length);
            foreach (var (path, curve) in state.clip.activeCurves)
                (path.Length == 0 ? transform : transform.Find(path))?.gameObject.SetActive(curve.Evaluate(time) > 0.5f);
        }

        private void Send(AnimationEvent e)
        {
            object arg = e.stringParameter ?? (object)(e.intParameter != 0 ? e.intParameter : (object)null);
            Engine.SendMessage(gameObject, e.functionName, arg);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored, so the sprite keeps no pivot, while Unity stores it on
        /// the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Pause() => isPlaying = false;

        public void Stop() => isPlaying = false;
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local = screenPoint - (Vector2)rect.position;
            return rect.rect.Contains(local);
        }

        /// <summary>
        /// The camera argument is ignored, and the point is tested against the rect offset by its
        /// position alone, without the camera projection Unity applies.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => RectangleContainsScreenPoint(rect, screenPoint);
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
    }

    /// <summary>노출된 매개변수(이름)의 값만 가지는 믹서.</summary>
    public sealed class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (var p in exposedParameters) parameters[p] = 0f;
        }

        public bool SetFloat(string name, float value)
        {
            if (!parameters.ContainsKey(name)) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    /// <summary>영상은 그리지 않는다: url 이 있는 파일이면 준비되고, 재생 시간만 흐른다.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public string url { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public event EventHandler prepareCompleted;

        /// <summary>
        /// Preparing finishes at once and raises prepareCompleted inside this call, whereas Unity
        /// prepares asynchronously and raises the event later.
        /// </summary>
        public void Prepare()
        {
            isPrepared = !string.IsNullOrEmpty(url) && System.IO.File.Exists(url);
            if (isPrepared) prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = isPrepared;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal override void Tick(float deltaTime)
        {
            if (isPlaying) time += deltaTime;
        }
    }
}
