// Stand-in for Unity's player loop: scenes, frames, coroutines, Invoke, deferred Destroy,
// Instantiate and the player's input. The host (the example or a test) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Simulated seconds per frame.</summary>
        public static float TimeStep = 1f / 60f;
        public static double time { get; private set; }
        internal static int frameCount { get; private set; }
        public static bool quitRequested, paused;
        public static Action<string> Log = Console.WriteLine;
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "visual-novel");

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, Action action, double due)> invokes = new List<(MonoBehaviour, string, Action, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static SceneManagement.Scene activeScene;
        static int? pendingScene;
        internal static string keyDown;
        static bool building;

        /// <summary>Destroys everything, forgets scenes and the PlayerPrefs in memory (not their file) and restarts the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear(); scenes.Clear(); pendingDestroys.Clear(); coroutines.Clear(); invokes.Clear();
            PlayerPrefs.Forget();
            time = 0; frameCount = 0; quitRequested = paused = false; pendingScene = null; keyDown = null;
        }

        public static void RegisterScene(int buildIndex, string name, Action build) { scenes[buildIndex] = (name, build); }
        internal static bool HasScene(int buildIndex) { return scenes.ContainsKey(buildIndex); }

        /// <summary>Loads a scene at once (the first one); scripts go through SceneManager.</summary>
        public static void LoadScene(int buildIndex) { pendingScene = null; DoLoad(buildIndex); }
        internal static void RequestScene(int buildIndex) { pendingScene = buildIndex; }

        public static void PressKey(string key) { keyDown = key.ToLowerInvariant(); }

        /// <summary>A click: the object's Button, or OnMouseDown where an enabled Collider2D is.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            UI.Button button = go.GetComponent<UI.Button>();
            if (button != null && button.enabled && button.interactable)
            {
                Guard(() => button.onClick.Invoke());
                return true;
            }
            Collider2D collider = go.GetComponent<Collider2D>();
            if (collider == null || !collider.enabled) return false;
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) Call(b, "OnMouseDown");
            return true;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / TimeStep - 1e-6); i > 0 && !quitRequested && !paused; i--) Step();
        }

        /// <summary>One frame: Start, Update, Invoke, coroutines, then the end of the frame.</summary>
        public static void Step()
        {
            if (quitRequested || paused) return;
            frameCount++;
            time += TimeStep;
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var call in invokes.ToArray())
            {
                if (call.due > time + 1e-6) continue;
                invokes.Remove(call);
                if (call.action != null) Guard(call.action);
                else if (call.target != null) CallInvoked(call.target, call.method);
            }
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && !(c.waitingFor is WaitForEndOfFrame) && Ready(c)) Resume(c);
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.waitingFor is WaitForEndOfFrame) Resume(c);
            coroutines.RemoveAll(c => c.done);
            keyDown = null;
            foreach (Object o in pendingDestroys.ToArray()) DestroyNow(o);
            pendingDestroys.Clear();
            if (pendingScene.HasValue) LoadScene(pendingScene.Value);
        }

        static bool Ready(Coroutine c)
        {
            if (c.waitingFor is WaitForSeconds) return c.frame < frameCount && time + 1e-6 >= c.resumeAt;
            if (c.waitingFor is Coroutine other) return other.done;
            return c.frame < frameCount;
        }

        static void DoLoad(int buildIndex)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.transform.root.gameObject.persistent) DestroyNow(go);
            activeScene = new SceneManagement.Scene(buildIndex, scenes[buildIndex].name);
            int first = objects.Count;
            building = true;
            try { scenes[buildIndex].build(); }
            finally { building = false; }
            foreach (GameObject go in objects.GetRange(first, objects.Count - first)) AwakeObject(go);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        /// <summary>Takes a built hierarchy out of the scene: an asset for Instantiate.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.isAsset = true;
            objects.Remove(go);
            foreach (Transform child in go.transform) MakePrefab(child.gameObject);
            return go;
        }

        /// <summary>Live scene objects, in creation order.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                if (!go.destroyed) foreach (Component c in go.components) if (c is MonoBehaviour b) found.Add(b);
            return found;
        }

        /// <summary>Awake for the behaviours not yet awake; while a scene is built, after it.</summary>
        internal static void AwakeObject(GameObject go)
        {
            if (building || go.destroyed || go.isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed) { b.awoken = true; Call(b, "Awake"); }
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            AwakeObject(go);
            foreach (Transform child in go.transform) AwakeHierarchy(child.gameObject);
        }

        internal static void StopInactiveCoroutines()
        {
            foreach (Coroutine c in coroutines)
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, frame = frameCount };
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (c.done) return;
            if (!more) { c.done = true; return; }
            c.waitingFor = c.routine.Current;
            c.frame = frameCount;
            if (c.waitingFor is WaitForSeconds wait) c.resumeAt = time + wait.seconds;
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add((target, method, null, time + delay));
        }

        /// <summary>Runs an action on the next frame (e.g. a video's prepareCompleted).</summary>
        internal static void NextFrame(Action action) { invokes.Add((null, null, action, time + TimeStep / 2)); }

        static void CallInvoked(MonoBehaviour target, string method)
        {
            if (target.destroyed) return;
            if (Method(target.GetType(), method) == null)
            {
                Log("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            Call(target, method);
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }

        static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Method(b.GetType(), name);
            if (m == null) return;
            Guard(() =>
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator routine) StartCoroutine(b, routine);
            });
        }

        /// <summary>Logs a script's exception as Unity's console does, and goes on.</summary>
        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                // Only the exception's first stack-trace line is logged, whereas Unity's console
                // shows the whole trace.
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                string[] trace = (e.StackTrace ?? "").Split('\n');
                Log(e.GetType().Name + ": " + e.Message + (trace.Length > 0 ? "\n" + trace[0].Trim() : ""));
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
                go.transform.parentField = null;
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>A copy of the whole hierarchy; references inside it point at the copies.</summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copied = new List<Component>();
            GameObject copy = CloneTree(source, parent, map, copied);
            foreach (Component c in copied) CopyFields(c, (Component)map[c], map);
            copy.name = source.name + "(Clone)";
            AwakeHierarchy(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copied)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag, active = source.active };
            map[source] = go;
            foreach (Component c in source.components)
            {
                Component made = c is Transform && !(c is RectTransform) ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = made;
                copied.Add(c);
            }
            go.transform.SetParent(parent, false);
            foreach (Transform child in source.transform) CloneTree(child.gameObject, go.transform, map, copied);
            return go;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]); events start empty.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // UnityEvent fields are skipped, so a copy starts with no listeners at all.
                    // Unity's Instantiate copies an event's persistent listeners.
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object inside)) value = inside;
                    else if (value is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                    {
                        IList remapped = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object item in list) remapped.Add(item is Object io && map.TryGetValue(io, out Object r) ? r : item);
                        value = remapped;
                    }
                    // Values that are neither an Object nor a list of Objects are assigned by
                    // reference, so a List<string> or other class field is shared by the original
                    // and the copy. Unity serializes such values into separate copies.
                    f.SetValue(to, value);
                }
        }
    }
}
