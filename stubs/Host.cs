// Stand-in for the engine's own loop (the host's part): it calls Awake, OnEnable, Start, FixedUpdate,
// Update and OnDisable, resumes coroutines, runs Invoke and tween timers, destroys at the end of
// the frame and fills null serialized fields as the engine's serializer does. The player, the
// example and the tests drive it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        class Timer
        {
            public int frame;
            public float time;
            public Action action;
        }

        public static readonly List<GameObject> Roots = new List<GameObject>();
        static List<Coroutine> Coroutines = new List<Coroutine>();
        static List<Timer> Timers = new List<Timer>();
        static List<Object> DestroyQueue = new List<Object>();
        static Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        // Unloads everything and starts again at time zero, offline, with no touches.
        public static void Reset()
        {
            foreach (GameObject root in Roots.ToArray())
                MarkDestroyed(root);
            Roots.Clear();
            Coroutines.Clear();
            Timers.Clear();
            DestroyQueue.Clear();
            Time.time = Time.deltaTime = Time.timeSinceLevelLoad = 0;
            Time.frameCount = 0;
            Input.touches = new Touch[0];
            Network.Disconnect();
            Network.connections = new NetworkPlayer[0];
        }

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;

            List<Component> live = ActiveComponents();
            foreach (Component c in live)
            {
                if (c && c.enabledCalled && !c.started)
                {
                    c.started = true;
                    IEnumerator routine = Call(c, "Start") as IEnumerator;
                    if (routine != null)
                        StartCoroutine((MonoBehaviour)c, routine);
                }
            }
            // FixedUpdate runs exactly once per Step whatever deltaTime is, unlike Unity, which
            // runs it on its own fixed timestep, zero or more times a frame.
            foreach (string message in new string[] { "FixedUpdate", "Update" })
                foreach (Component c in live)
                    if (c && c.enabledCalled && c.gameObject.activeInHierarchy)
                        Call(c, message);

            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                    Coroutines.Remove(co);
                else if (Time.frameCount >= co.frame && Time.time >= co.until && !Advance(co))
                    Coroutines.Remove(co);
            }
            foreach (Timer timer in Timers.ToArray())
            {
                if (Time.frameCount >= timer.frame && Time.time >= timer.time)
                {
                    Timers.Remove(timer);
                    timer.action();
                }
            }
            // Destroyed objects and components hear OnDisable only; no OnDestroy is sent, unlike
            // Unity, which sends OnDestroy to each awoken component it destroys.
            foreach (Object o in DestroyQueue.ToArray())
            {
                GameObject go = o as GameObject;
                if (go is not null)
                {
                    if (go.activeInHierarchy)
                        Deactivate(go);
                    if (go.transform.parent is not null)
                        go.transform.parent.children.Remove(go.transform);
                    Roots.Remove(go);
                    MarkDestroyed(go);
                }
                else
                {
                    Component c = (Component)o;
                    Sleep(c);
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
            DestroyQueue.Clear();
        }

        // Runs frames of the given length until the given game time has passed.
        public static void Run(float seconds, float deltaTime = 1 / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime)
                Step(deltaTime);
        }

        // The engine's quit: every active component hears OnApplicationQuit.
        public static void Quit()
        {
            foreach (Component c in ActiveComponents())
                Call(c, "OnApplicationQuit");
        }

        public static List<Component> ActiveComponents()
        {
            List<Component> found = new List<Component>();
            foreach (GameObject root in Roots.ToArray())
                found.AddRange(root.GetComponentsInChildren<Component>());
            return found;
        }

        // Calls a method by name, public or not, declared anywhere in the class chain; null when none.
        public static object Call(object target, string methodName, params object[] args)
        {
            string key = target.GetType().FullName + "." + methodName + "/" + args.Length;
            MethodInfo method;
            if (!Methods.TryGetValue(key, out method))
            {
                for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(AnyInstance))
                        if (m.Name == methodName && m.GetParameters().Length == args.Length)
                            method = m;
                Methods[key] = method;
            }
            if (method == null)
                return null;
            // An exception from a called method propagates out of Step and ends the frame there,
            // unlike Unity, which logs it and goes on with the other components.
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c && go.activeInHierarchy)
                    Wake(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                    Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                Sleep(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Deactivate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.enabledCalled && c.gameObject.activeInHierarchy)
            {
                c.enabledCalled = true;
                Call(c, "OnEnable");
            }
        }

        static void Sleep(Component c)
        {
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                Call(c, "OnDisable");
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.transform.destroyed = true;
            foreach (Component c in go.components)
                c.destroyed = true;
            foreach (Transform child in go.transform.children)
                MarkDestroyed(child.gameObject);
        }

        // The serializer's part: null public lists, arrays and [Serializable] classes become empty ones.
        internal static void FillSerializedFields(object target, int depth)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null || depth > 6)
                    continue;
                if (type.IsArray)
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(type));
                else if (type.IsClass && Attribute.IsDefined(type, typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type))
                {
                    object value = Activator.CreateInstance(type);
                    FillSerializedFields(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            if (Advance(co))
                Coroutines.Add(co);
            return co;
        }

        static bool Advance(Coroutine co)
        {
            if (!co.routine.MoveNext())
                return false;
            WaitForSeconds wait = co.routine.Current as WaitForSeconds;
            co.frame = Time.frameCount + 1;
            co.until = wait == null ? 0 : Time.time + wait.seconds;
            return true;
        }

        internal static void After(float delay, Action action)
        {
            Timer timer = new Timer();
            timer.frame = Time.frameCount + 1;
            timer.time = Time.time + delay;
            timer.action = action;
            Timers.Add(timer);
        }

        internal static void QueueDestroy(Object o)
        {
            if (o && !DestroyQueue.Contains(o))
                DestroyQueue.Add(o);
        }
    }
}
