// A stand-in for Unity's player loop and scene loading (UnityEngine, UnityEngine.SceneManagement):
// it runs the scripts' messages frame by frame, as the engine would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static bool loading, inFrame;
        internal static string pendingScene;

        internal static IEnumerable<GameObject> Live() => objects.Where(go => go.activeInHierarchy).ToList();

        // The components of a type on the scene's active objects.
        internal static List<T> Live<T>() => Live().SelectMany(go => go.components).OfType<T>().ToList();

        static List<MonoBehaviour> Scripts() => Live<MonoBehaviour>().Where(b => b.enabled).ToList();

        static void Each(List<MonoBehaviour> scripts, Func<MonoBehaviour, bool> when, string message)
        {
            foreach (var b in scripts)
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy && when(b)) Call(b, message);
        }

        // Stand-in: any object of the scene by name, inactive ones too, as the editor's Hierarchy shows it.
        public static GameObject Find(string name) => objects.FirstOrDefault(go => go.name == name && !go.transform.root.gameObject.isPrefab);

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        // One frame of the player loop: physics, Start, Update, Invoke, coroutines, animation,
        // LateUpdate, visibility, then destruction and scene loading at its end.
        public static void RunFrame()
        {
            inFrame = true;
            Time.time += Time.deltaTime;
            Physics.Step();
            var scripts = Scripts();
            Each(scripts, b => !b.started && (b.started = true), "Start");
            Each(scripts, b => b.started, "Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.owner) Call(i.owner, i.method);
            }
            foreach (var co in routines.ToList())
                if (co.stopped || !co.owner || (co.Ready && !co.Step())) routines.Remove(co);
            foreach (var anim in Live<Animator>()) anim.Step();
            Each(Scripts(), b => b.started, "LateUpdate");
            Renderer.UpdateVisibility();
            foreach (var d in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
            inFrame = false;
            if (pendingScene != null) SceneManagement.SceneManager.Build(pendingScene);
        }

        // Calls a message method, private ones too, with its one argument when it takes one.
        internal static void Call(Component target, string message, object arg = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(Members).FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
                methods[(type, message)] = m;
            }
            try
            {
                m?.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, a script's exception is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Send(GameObject go, string message, object arg = null)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) Call(b, message, arg);
        }

        internal static void Wake(Component c)
        {
            if (c is not MonoBehaviour b) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        // Awake and OnEnable when a hierarchy becomes active; OnDisable, and its coroutines end,
        // when it goes inactive.
        internal static void Activation(GameObject go, bool on)
        {
            foreach (var c in go.components.ToList())
            {
                if (on) Wake(c);
                else if (c is MonoBehaviour b && b.awoken && b.enabled) Call(b, "OnDisable");
            }
            if (!on) routines.RemoveAll(co => co.owner.gameObject == go);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activation(child.gameObject, on);
        }

        // Unity's serializer never leaves a serialized UnityEvent or array null.
        internal static void FillSerialized(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
                if (f.GetValue(c) == null)
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
        }

        // The fields Instantiate copies: serialized ones of scripts, all of the engine's own components.
        static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            var own = typeof(Engine).Assembly;
            var skip = new[] { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform) };
            for (var t = type; t != null && !skip.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (t.Assembly == own || f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
        }

        internal static GameObject Copy(GameObject original, Transform parent, Action<Transform> place)
        {
            bool was = loading;
            loading = true;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, parent, map);
            copy.name = original.name + "(Clone)";
            place?.Invoke(copy.transform);
            foreach (var pair in map.Where(p => p.Key is Component))
                foreach (var f in CopiedFields(pair.Key.GetType()))
                {
                    object v = f.GetValue(pair.Key);
                    if (v is Object o && map.TryGetValue(o, out var inCopy)) v = inCopy;
                    else if (v is Object[] arr)
                    {
                        var typed = Array.CreateInstance(f.FieldType.GetElementType(), arr.Length);
                        for (int i = 0; i < arr.Length; i++) typed.SetValue(arr[i] != null && map.TryGetValue(arr[i], out var m) ? m : arr[i], i);
                        v = typed;
                    }
                    f.SetValue(pair.Value, v);
                }
            loading = was;
            if (!loading && copy.activeInHierarchy) Activation(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null) copy.transform.Attach(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Where(c => c is not Transform))
                map[c] = copy.components.FirstOrDefault(x => x.GetType() == c.GetType() && !map.ContainsValue(x)) ?? copy.AddComponent(c.GetType());
            foreach (var child in original.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) doomed.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj, bool withObject = false)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Activation(go, false);
                go.destroyed = true;
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c, true);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (!withObject && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        // Destroys every object of the scene and builds the named one, then wakes it as a loaded scene.
        internal static void LoadScene(string name, Action build)
        {
            pendingScene = null;
            foreach (var go in objects.Where(go => go.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            routines.Clear();
            invokes.Clear();
            doomed.Clear();
            loading = true;
            build();
            loading = false;
            foreach (var go in objects.Where(go => go.transform.parent == null && go.activeInHierarchy).ToList()) Activation(go, true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string active;

        // Stand-in: the host registers how each scene is built, as a Unity scene file would hold it.
        public static void Register(string name, Action build) => builders[name] = build;

        public static Scene GetActiveScene() => new Scene { name = active };

        // As in Unity, a load asked for during a frame happens at the frame's end.
        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName)) Debug.LogError($"Scene '{sceneName}' couldn't be loaded.");
            else if (Engine.inFrame) Engine.pendingScene = sceneName;
            else Build(sceneName);
        }

        internal static void Build(string sceneName)
        {
            active = sceneName;
            Engine.LoadScene(sceneName, builders[sceneName]);
        }
    }
}
