// A stand-in for the rest of what the scripts use from Unity and its packages: Animator, audio (logged,
// no sound device), renderers with a camera's view, legacy Input and Cursor (UnityEngine), UnityEvent
// (UnityEngine.Events), AudioMixerGroup (UnityEngine.Audio), the Input System's callback context
// (UnityEngine.InputSystem) and TextMeshPro's text and dropdown (TMPro).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public float length = 1f;
        public void AddEvent(AnimationEvent evt) => events.Add(evt);
    }

    // Keeps its parameters; a trigger plays the clip set for it and calls the clip's events by name on
    // this object at their times.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        readonly List<string> triggers = new List<string>();
        AnimationClip _playing;
        float _clipTime;
        public float speed { get; set; } = 1f;

        public AnimatorControllerParameter[] parameters =>
            values.Keys.Select(n => new AnimatorControllerParameter { name = n }).ToArray();

        // Stand-in: the clip that a trigger plays, as the Animator Controller would hold it.
        public void SetClip(string trigger, AnimationClip clip) => clips[trigger] = clip;

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;

        public void SetTrigger(string name)
        {
            values[name] = true;
            if (!triggers.Contains(name)) triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            values[name] = false;
            triggers.Remove(name);
        }

        internal void Step()
        {
            if (!enabled) return;
            if (triggers.Count > 0)
            {
                // There are no states or transitions here: when several triggers are pending at a
                // step, all are cleared and only the clip of the last one set plays, and a trigger
                // with no clip set stops the clip that was playing.
                string last = triggers[^1];
                foreach (var t in triggers) values[t] = false;
                triggers.Clear();
                _playing = clips.GetValueOrDefault(last);
                _clipTime = 0f;
                foreach (var e in _playing?.events.Where(e => e.time <= 0f) ?? Enumerable.Empty<AnimationEvent>()) Engine.Send(gameObject, e.functionName);
            }
            if (_playing == null || speed == 0f) return;
            var clip = _playing;
            float from = _clipTime;
            _clipTime += Time.deltaTime * speed;
            foreach (var e in clip.events.Where(e => e.time > from && e.time <= _clipTime).ToList())
                if (_playing == clip) Engine.Send(gameObject, e.functionName);
            if (_playing == clip && _clipTime >= clip.length) _playing = null;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f, spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public void Play() => PlayOneShot(clip);

        public void PlayOneShot(AudioClip audioClip, float volumeScale = 1f)
        {
            // Only a log line is written, and volumeScale, pitch, spatialBlend and
            // outputAudioMixerGroup have no effect, where Unity mixes and plays the sound through
            // the source.
            if (audioClip != null) Debug.Log($"[sound] {audioClip.name}");
        }
    }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class Camera : Behaviour
    {
        // Stand-in: half the width and height of what the camera sees around its position.
        internal Vector2 viewHalfSize = new Vector2(14f, 8f);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        internal bool isVisible;

        // OnBecameVisible and OnBecameInvisible when a renderer enters or leaves the camera's view.
        internal static void UpdateVisibility()
        {
            var cam = Object.FindFirstObjectByType<Camera>();
            if (cam == null) return;
            Vector3 c = cam.transform.position;
            foreach (var r in Engine.Live<Renderer>())
            {
                Vector3 p = r.transform.position;
                // Only the renderer's position counts, tested against a fixed box around the
                // camera in x and y; its bounds, its depth and the camera's rotation and
                // projection are ignored, and a disabled renderer counts as unseen.
                bool seen = r.enabled && Math.Abs(p.x - c.x) <= cam.viewHalfSize.x && Math.Abs(p.y - c.y) <= cam.viewHalfSize.y;
                if (seen == r.isVisible) continue;
                r.isVisible = seen;
                Engine.Send(r.gameObject, seen ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum KeyCode { E = 101 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        // Stand-in: the host presses or releases a key for the next frame.
        public static void PressKey(KeyCode key) => down.Add(key);
        public static void ReleaseKey(KeyCode key) => up.Add(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) => calls.Add(d);
        protected void Remove(Delegate d) => calls.Remove(d);
        protected List<T> Calls<T>() => calls.OfType<T>().ToList();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Calls<UnityAction>().ForEach(call => call());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Calls<UnityAction<T0>>().ForEach(call => call(arg0));
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Calls<UnityAction<T0, T1>>().ForEach(call => call(arg0, arg1));
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Started = 2, Performed = 3, Canceled = 4 }

    public class InputAction
    {
        public readonly struct CallbackContext
        {
            readonly object _value;

            // Stand-in: the host builds the context that the Input System would pass.
            public CallbackContext(InputActionPhase phase, object value = null)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>
            /// A value of another type, or none, gives default here, while the Input System throws
            /// when the requested type does not match the control's value type.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.MonoBehaviour
    {
        public int value;
    }
}
