// Stand-in for the Unity engine (UnityEngine.dll): game objects and components, messages found by
// name through reflection, scenes built by the host for each level, a frame loop of 50 fixed steps
// a second, coroutines and InvokeRepeating. It renders nothing.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Active components of the type, in creation order, as an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Component> found = Engine.objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).Where(type.IsInstanceOfType).ToList();
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Repeating { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Deactivating calls no OnDisable and activating no OnEnable here, unlike Unity;
            // activating only wakes components that have not been awoken yet.
            bool shown = activeInHierarchy;
            active = value;
            if (!value) return;
            Engine.AwakeAll(this);
            if (!shown) foreach (IShown part in GetComponentsInChildren<IShown>()) part.Show();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) Engine.AwakeAll(this);
            return component;
        }

        public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() where T : class { return GetComponentsInChildren<T>().FirstOrDefault(); }

        /// <summary>
        /// Inactive children are included here, while Unity's GetComponentsInChildren and
        /// GetComponentInChildren skip them unless asked to include inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        /// <summary>Calls the named method, private ones too, on every script of this object while it is active.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message with no receiver is passed over silently here, while Unity's SendMessage
            // logs an error by default.
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList()) Engine.Call(script, methodName, value);
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }
    }

    /// <summary>The loop that stands in for the engine's player: the host registers scenes and runs it.</summary>
    public static class Engine
    {
        public const float FixedStep = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Repeating> invokes = new List<Repeating>();
        private static List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static int? pendingLevel;
        private static bool building;
        private static bool quit;

        /// <summary>Game time runs this many times faster than real time; 0 runs frames as fast as they come.</summary>
        public static float Speed = 1;
        public static int LoadedLevel { get; private set; } = -1;

        internal class Repeating { public MonoBehaviour owner; public string method; public double next; public float rate; }
        private class Routine { public MonoBehaviour owner; public Stack<IEnumerator> stack = new Stack<IEnumerator>(); public double resumeAt; }

        public static void RegisterScene(int level, Action build) { scenes[level] = build; }
        public static void LoadLevel(int level) { pendingLevel = level; }
        /// <summary>Runs the action on the main loop; safe to call from any thread.</summary>
        public static void Post(Action action) { posted.Enqueue(action); }
        public static void Quit() { quit = true; }

        /// <summary>Runs frames at the speed set until Quit.</summary>
        public static void Run()
        {
            quit = false;
            Stopwatch clock = Stopwatch.StartNew();
            long frames = 0;
            while (!quit)
            {
                Step();
                frames++;
                if (Speed > 0)
                {
                    int wait = (int)(frames * FixedStep * 1000 / Speed - clock.ElapsedMilliseconds);
                    if (wait > 0) Thread.Sleep(wait);
                }
            }
        }

        /// <summary>One frame: a level load, Start, FixedUpdate, Update, then coroutines and invokes.</summary>
        public static void Step()
        {
            if (pendingLevel.HasValue) BuildScene();
            Action action;
            while (posted.TryDequeue(out action)) Guard(action);
            foreach (MonoBehaviour script in Scripts())
            {
                if (!started.Contains(script)) { started.Add(script); Call(script, "Start", null); }
            }
            // Each frame runs exactly one FixedUpdate, and Update reads the same fixed deltaTime,
            // while Unity runs a varying number of fixed steps per frame and gives Update the real
            // frame time.
            Time.deltaTime = FixedStep;
            foreach (MonoBehaviour script in Scripts()) Call(script, "FixedUpdate", null);
            foreach (MonoBehaviour script in Scripts()) Call(script, "Update", null);
            Time.now += FixedStep;
            foreach (Routine routine in routines.ToList())
            {
                // A coroutine on an inactive object only pauses here and resumes once the object
                // is active again, while Unity stops the coroutines of a deactivated object.
                if (routine.owner.gameObject.activeInHierarchy && Time.now >= routine.resumeAt && !Advance(routine)) routines.Remove(routine);
            }
            foreach (Repeating call in invokes.ToList())
            {
                while (Time.now >= call.next && invokes.Contains(call)) { call.next += call.rate; Call(call.owner, call.method, null); }
            }
        }

        private static void BuildScene()
        {
            int level = pendingLevel.Value;
            pendingLevel = null;
            // The old objects are dropped without any OnDestroy call, which Unity makes when a
            // scene unloads.
            objects = new List<GameObject>();
            routines = new List<Routine>();
            invokes = new List<Repeating>();
            awoken.Clear();
            started.Clear();
            building = true;
            scenes[level]();
            building = false;
            LoadedLevel = level;
            foreach (GameObject g in objects.ToList()) if (g.activeInHierarchy) AwakeAll(g);
            foreach (MonoBehaviour script in Scripts()) Call(script, "OnLevelWasLoaded", level);
        }

        internal static void AwakeAll(GameObject g)
        {
            if (building) return;
            foreach (Component c in g.components.ToList())
            {
                if (awoken.Add(c) && c is MonoBehaviour) Call((MonoBehaviour)c, "Awake", null);
            }
            foreach (Transform child in g.transform.children.ToList()) if (child.gameObject.activeSelf) AwakeAll(child.gameObject);
        }

        private static List<MonoBehaviour> Scripts()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(s => s.enabled).ToList();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine r = new Routine { owner = owner };
            r.stack.Push(routine);
            if (Advance(r)) routines.Add(r);
        }

        /// <summary>Runs a coroutine to its next yield; false once it has finished.</summary>
        private static bool Advance(Routine r)
        {
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); return false; }
                if (!more) { r.stack.Pop(); continue; }
                WaitForSeconds wait = top.Current as WaitForSeconds;
                if (top.Current is IEnumerator) { r.stack.Push((IEnumerator)top.Current); continue; }
                r.resumeAt = Time.now + (wait != null ? wait.seconds : 0.001);
                return true;
            }
            return false;
        }

        /// <summary>Finds the method by name on the most derived type first, private ones too, and calls it.</summary>
        internal static void Call(MonoBehaviour script, string name, object value)
        {
            string key = script.GetType().FullName + "." + name;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = script.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                methods[key] = method;
            }
            if (method == null) return;
            object[] args = method.GetParameters().Length == 1 ? new[] { value } : new object[0];
            try { method.Invoke(script, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
