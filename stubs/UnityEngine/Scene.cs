// Stand-in for the Unity engine's player loop, scene and serialization (UnityEngine): the start calls
// Scene.RunFrame once a frame; Scene.Reset clears the scene and the engine's static state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();

        class CoroutineState
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public float resumeAt;
            public AsyncOperation operation;
        }

        // Posts continuations of async methods to the next frame, as Unity's main thread context does.
        class FrameContext : SynchronizationContext
        {
            readonly List<(SendOrPostCallback, object)> posted = new List<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted) posted.Add((d, state));
            }

            public void Drain()
            {
                List<(SendOrPostCallback, object)> now;
                lock (posted) { now = posted.ToList(); posted.Clear(); }
                foreach (var (d, state) in now)
                    Guard(() => d(state));
            }
        }

        public static void RunFrame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // fixedTime simply equals time and no FixedUpdate phase runs, while Unity steps
            // fixedTime by its fixed timestep and calls FixedUpdate on each step.
            Time.fixedTime = Time.time;
            Time.frameCount++;
            context.Drain();

            List<MonoBehaviour> behaviours = components.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && b.createdFrame < Time.frameCount && Runs(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            RunPhase(behaviours, "Update");
            StepCoroutines();
            RunPhase(behaviours, "LateUpdate");
            GUILayout.BeginFrame();
            // Runs OnGUI once a frame; Unity calls it once per GUI event, with at least a layout
            // and a repaint pass each frame.
            RunPhase(behaviours, "OnGUI");
            ProcessDestroys();
        }

        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            pendingDestroy.AddRange(objects.Where(g => g.transform.parent == null));
            ProcessDestroys();
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            Resources.Clear();
            Time.time = Time.fixedTime = Time.deltaTime = 0;
            Time.frameCount = 0;
            Application.quitRequested = false;
            Input.mousePosition = Vector3.zero;
            GUILayout.Clear();
            Mirror.NetworkServer.Reset();
            Mirror.NetworkClient.Reset();
        }

        static bool Runs(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        static void RunPhase(List<MonoBehaviour> behaviours, string method)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && Runs(b))
                    Call(b, method);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static void Call(Component c, string method)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                // Only parameterless methods are found and their return value is dropped, so an
                // IEnumerator Start never runs its body, whereas Unity runs such a Start as a
                // coroutine.
                info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[(type, method)] = info;
            }
            if (info != null)
                Guard(() => info.Invoke(c, null));
        }

        internal static void Attach(GameObject g, Component c)
        {
            c.owner = g;
            c.createdFrame = Time.frameCount;
            g.components.Add(c);
            components.Add(c);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed)
                return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed)
                Call(c, "OnEnable");
        }

        internal static IEnumerable<GameObject> Subtree(GameObject g, bool activeOnly)
        {
            if (activeOnly && !g.activeInOwnTree)
                yield break;
            yield return g;
            foreach (Transform child in g.transform.children.ToList())
            {
                foreach (GameObject d in Subtree(child.gameObject, activeOnly))
                    yield return d;
            }
        }

        internal static void ChangeActivation(GameObject g, Action change)
        {
            List<GameObject> tree = Subtree(g, false).ToList();
            List<bool> before = tree.Select(o => o.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now == before[i])
                    continue;
                foreach (Component c in tree[i].components.ToList())
                {
                    if (now)
                        Wake(c);
                    else if (c is Behaviour b && b.enabled && c.awoken)
                        Call(c, "OnDisable");
                }
            }
        }

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is GameObject go ? go : ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, parent, map, source.name + "(Clone)", true);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serialization.CopyFields(from, pair.Value, map);
                    Serialization.ApplyDefaults(pair.Value, 5);
                }
            }
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, string name, bool root)
        {
            GameObject copy = new GameObject(name);
            copy.SetActive(!root && source.activeSelf);
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            to.SetParent(parent, false);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.rect = from.rect;
            to.pivot = from.pivot;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                    ((Behaviour)made).enabled = b.enabled;
                Attach(copy, made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map, child.name, false);
            return copy;
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (obj.destroyed)
                    continue;
                if (obj is GameObject g)
                {
                    foreach (GameObject d in Subtree(g, false).Reverse().ToList())
                    {
                        foreach (Component c in d.components.ToList())
                            DestroyComponent(c);
                        d.destroyed = true;
                        objects.Remove(d);
                    }
                    g.transform.parent?.children.Remove(g.transform);
                }
                else if (obj is Component c)
                {
                    DestroyComponent(c);
                }
                else
                {
                    obj.destroyed = true;
                }
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.enabled && c.awoken && c.gameObject.activeInHierarchy)
                Call(c, "OnDisable");
            if (c.awoken)
                Call(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            components.Remove(c);
            coroutines.RemoveAll(r => r.owner == (object)c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            CoroutineState state = new CoroutineState { owner = owner, routine = routine };
            if (Advance(state))
                coroutines.Add(state);
            return new Coroutine();
        }

        static bool Advance(CoroutineState state)
        {
            bool more = false;
            Guard(() => more = state.routine.MoveNext());
            if (!more)
                return false;
            state.operation = state.routine.Current as AsyncOperation;
            // Only WaitForSeconds and AsyncOperation yields are waited on; any other value, a
            // Coroutine or a nested IEnumerator included, resumes the routine next frame, whereas
            // Unity waits for a yielded coroutine to finish and runs a yielded enumerator as a
            // nested one.
            state.resumeAt = state.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            return true;
        }

        static void StepCoroutines()
        {
            foreach (CoroutineState state in coroutines.ToList())
            {
                bool ready = (state.operation == null || state.operation.isDone) && Time.time >= state.resumeAt;
                if (!state.owner.gameObject.activeInHierarchy || (ready && !Advance(state)))
                    coroutines.Remove(state);
            }
        }
    }

    // Unity's serialization as the scripts see it: defaults on new components, deep copies on Instantiate.
    static class Serialization
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
                }
            }
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t.IsSerializable && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static object Create(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void ApplyDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(obj);
                if (t == typeof(string) && value == null)
                    f.SetValue(obj, "");
                else if (t.IsArray && value == null)
                    f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t) && value == null)
                    f.SetValue(obj, Activator.CreateInstance(t));
                else if (IsSerializableClass(t) && depth > 0)
                {
                    value = value ?? Create(t);
                    ApplyDefaults(value, depth - 1);
                    f.SetValue(obj, value);
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                if (TryCopy(f.GetValue(from), f.FieldType, map, 7, out object value))
                    f.SetValue(to, value);
            }
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null || value is string || type.IsValueType)
                return true;
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (depth <= 0)
                return false;
            if (value is Array array)
            {
                Array made = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopy(array.GetValue(i), type.GetElementType(), map, depth - 1, out object item))
                        made.SetValue(item, i);
                }
                copy = made;
                return true;
            }
            if (IsList(type))
            {
                IList made = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (object item in (IList)value)
                {
                    TryCopy(item, element, map, depth - 1, out object itemCopy);
                    made.Add(itemCopy);
                }
                copy = made;
                return true;
            }
            if (IsSerializableClass(value.GetType()))
            {
                copy = Create(value.GetType());
                foreach (FieldInfo f in Fields(value.GetType()))
                {
                    if (TryCopy(f.GetValue(value), f.FieldType, map, depth - 1, out object fieldCopy))
                        f.SetValue(copy, fieldCopy);
                }
                return true;
            }
            return false;
        }
    }
}
