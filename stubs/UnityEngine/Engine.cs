// Stand-in for the Unity engine: the frame loop, life cycle calls, destruction and Instantiate's copy (host-facing, not Unity API).
#pragma warning disable SYSLIB0050 // Unity's own serialization rules read [Serializable] / [NonSerialized]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        // Unity's magic methods of one class, found by name on the most derived class first, private ones included.
        internal sealed class Magic
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, TriggerEnter, TriggerStay, TriggerExit,
                CollisionEnter, CollisionStay, CollisionExit;
        }

        /// <summary>
        /// Each RunFrame advances time by exactly this, scaled by timeScale, not by the real
        /// elapsed time as Unity does. With the default 1/60 and a fixedDeltaTime of 0.02, six
        /// frames (0.1 s) give five fixed steps: none on the first frame, then one on each of the
        /// next five.
        /// </summary>
        public static float FrameTime = 1f / 60f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> pendingSet = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, double time)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
        static readonly Dictionary<Type, Magic> magics = new Dictionary<Type, Magic>();
        static bool loading, inFrame, dirty;
        internal static int pendingScene = -1;

        // While true, Awake/OnEnable/OnDisable of components are held back and run in order when it turns false.
        public static bool Loading
        {
            get { return loading; }
            set
            {
                loading = value;
                if (value) return;
                while (pending.Count > 0)
                {
                    MonoBehaviour[] batch = pending.ToArray();
                    pending.Clear();
                    pendingSet.Clear();
                    foreach (MonoBehaviour b in batch)
                        Refresh(b);
                }
            }
        }

        public static IEnumerable<GameObject> AllObjects => Snapshot();

        internal static GameObject[] Snapshot()
        {
            if (dirty)
            {
                objects.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                dirty = false;
            }
            return objects.ToArray();
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Added(Component c, bool wake)
        {
            if (!(c is MonoBehaviour b)) return;
            Type t = b.GetType();
            if (!magics.TryGetValue(t, out b.e_Magic))
            {
                b.e_Magic = magics[t] = new Magic
                {
                    Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                    FixedUpdate = Find(t, "FixedUpdate"), Update = Find(t, "Update"), LateUpdate = Find(t, "LateUpdate"),
                    OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
                    TriggerEnter = Find(t, "OnTriggerEnter", 1), TriggerStay = Find(t, "OnTriggerStay", 1), TriggerExit = Find(t, "OnTriggerExit", 1),
                    CollisionEnter = Find(t, "OnCollisionEnter", 1), CollisionStay = Find(t, "OnCollisionStay", 1), CollisionExit = Find(t, "OnCollisionExit", 1)
                };
            }
            behaviours.Add(b);
            if (wake) Refresh(b);
        }

        static MethodInfo Find(Type t, string name, int args = 0)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args)
                        return m;
            return null;
        }

        internal static void Call(MonoBehaviour b, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, arg == null ? null : new[] { arg });
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Brings a behaviour's Awake / OnEnable / OnDisable state in line with its object and enabled flag.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (loading)
            {
                if (pendingSet.Add(b)) pending.Add(b);
                return;
            }
            GameObject go = b.gameObject;
            if (!go.activeInHierarchy)
            {
                StopCoroutines(b);
                if (b.e_On)
                {
                    b.e_On = false;
                    Call(b, b.e_Magic.OnDisable);
                }
                return;
            }
            if (!b.e_Awoken)
            {
                b.e_Awoken = true;
                Call(b, b.e_Magic.Awake);
            }
            bool want = b.e_Enabled && !b.destroyed && go.activeInHierarchy;
            if (want && !b.e_On)
            {
                b.e_On = true;
                Call(b, b.e_Magic.OnEnable);
            }
            else if (!want && b.e_On)
            {
                b.e_On = false;
                Call(b, b.e_Magic.OnDisable);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
                Refresh(b);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj == null) return;
            destroyQueue.Add((obj, Time.s_Time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    tree.Add(t.gameObject);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour b && b.e_On)
                        {
                            b.e_On = false;
                            Call(b, b.e_Magic.OnDisable);
                        }
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour b && b.e_Awoken && !b.destroyed)
                            Call(b, b.e_Magic.OnDestroy);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                        Gone(c);
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                dirty = true;
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    if (b.e_On)
                    {
                        b.e_On = false;
                        Call(b, b.e_Magic.OnDisable);
                    }
                    if (b.e_Awoken)
                        Call(b, b.e_Magic.OnDestroy);
                }
                Gone(c);
                c.gameObject.components.Remove(c);
                dirty = true;
            }
            else if (!(obj is Component))
                obj.destroyed = true;
        }

        static void Gone(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b)
                StopCoroutines(b);
        }

        // ---- Instantiate: copy the tree, copy each component's fields, point references inside the tree at the copies.

        internal static Object Clone(Object original, Action<Transform> place = null)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, typeof(Object), map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = Build(src, null, map);
            root.name = src.name + "(Clone)";
            root.transform.m_LocalPosition = src.transform.position;
            root.transform.m_LocalRotation = src.transform.rotation;
            place?.Invoke(root.transform);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Transform st)
                    CopyFields(st, pair.Value, typeof(Transform), map, 0);
                else if (pair.Key is Behaviour sb)
                {
                    ((Behaviour)pair.Value).e_Enabled = sb.e_Enabled;
                    CopyFields(sb, pair.Value, sb is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Behaviour), map, 0);
                }
                else if (pair.Key is Component sc)
                    CopyFields(sc, pair.Value, typeof(Component), map, 0);
            }
            foreach (KeyValuePair<object, object> pair in map)
                if (pair.Value is Component c)
                    Added(c, false);
            RefreshTree(root);
            return (Object)map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name);
            go.m_Active = src.m_Active;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            Transform st = src.transform, t = go.transform;
            if (st.GetType() != t.GetType())
                t = go.ReplaceTransform(st.GetType());
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            t.m_Parent = parent;
            parent?.m_Children.Add(t);
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
                Build(child.gameObject, t, map);
            return go;
        }

        /// <summary>
        /// Every instance field without [NonSerialized] is copied, private fields without
        /// [SerializeField] included. Unity's Instantiate copies only serialized fields and leaves
        /// the others at the values the new object was constructed with.
        /// </summary>
        static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0)
                        f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), map, depth));
        }

        // Objects in the tree map to their copies; arrays, lists and serializable plain classes are copied;
        // other references keep the copy's own constructed value when it has one, else are shared.
        static object CopyValue(object v, object fresh, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type type = v.GetType();
            if (type.IsValueType || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            // Delegates are copied, and any target inside the tree is rebound to its copy. Unity
            // does not serialize delegate fields, so a Unity clone keeps the delegate it was
            // constructed with.
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate one in d.GetInvocationList())
                    result = Delegate.Combine(result, one.Target != null && map.TryGetValue(one.Target, out object nt)
                        ? Delegate.CreateDelegate(one.GetType(), nt, one.Method) : one);
                return result;
            }
            if (depth > 10) return fresh ?? v;
            if (v is Array md && md.Rank > 1) return md.Clone();
            if (v is Array a)
            {
                Array na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    na.SetValue(CopyValue(a.GetValue(i), null, map, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v)
                    nl.Add(CopyValue(item, null, map, depth + 1));
                return nl;
            }
            if (v is Events.UnityEventBase || (type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly && !(v is IEnumerable))
            {
                object n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, n, null, map, depth + 1);
                return n;
            }
            // Unity's clone never shares such a reference with the original: a field of a type it
            // does not serialize keeps the constructed value, even when that value is null.
            return fresh ?? v;
        }

        // ---- Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner))
                    co.done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds ws) co.until = Time.s_Time + ws.seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed) continue;
                object w = co.wait;
                // Any yielded value other than those tested here, null included, resumes after the
                // next frame's Update. Unity's WaitForFixedUpdate, for one, resumes after a fixed
                // step instead.
                bool ready = endOfFrame ? w is WaitForEndOfFrame
                    : !(w is WaitForEndOfFrame) && co.frame < Time.frameCount &&
                      (w is WaitForSeconds ? Time.s_Time >= co.until
                      : w is Coroutine c ? c.done : true);
                if (ready) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.s_Time + time));

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && i.method == method);

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.time > Time.s_Time || !invokes.Remove(inv) || inv.owner.destroyed) continue;
                MethodInfo m = null;
                for (Type t = inv.owner.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else Call(inv.owner, m);
            }
        }

        // ---- The frame

        static void StartPending()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.e_On && !b.e_Started)
                {
                    b.e_Started = true;
                    Call(b, b.e_Magic.Start);
                }
        }

        static void CallAll(Func<Magic, MethodInfo> pick)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.e_On && b.e_Started)
                    Call(b, pick(b.e_Magic));
        }

        // One frame: time, fixed steps with trigger events, Start, Update, coroutines, Invoke, LateUpdate, end of frame, Destroy.
        public static void RunFrame()
        {
            inFrame = true;
            try
            {
                Snapshot();
                Time.frameCount++;
                Time.s_UnscaledDelta = FrameTime;
                Time.s_Unscaled += FrameTime;
                Time.s_Delta = FrameTime * Time.timeScale;
                Time.s_Time += Time.s_Delta;
                StartPending();
                while (Time.fixedDeltaTime > 0 && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_FixedUnscaledDelta = Time.timeScale > 0 ? Time.fixedDeltaTime / Time.timeScale : Time.fixedDeltaTime;
                    Time.s_FixedUnscaled += Time.s_FixedUnscaledDelta;
                    Time.inFixed = true;
                    try
                    {
                        CallAll(m => m.FixedUpdate);
                        if (Physics.autoSimulation) Physics.Step();
                    }
                    finally
                    {
                        Time.inFixed = false;
                    }
                }
                StartPending();
                CallAll(m => m.Update);
                ResumeCoroutines(false);
                RunInvokes();
                CallAll(m => m.LateUpdate);
                ResumeCoroutines(true);
                for (int i = destroyQueue.FindIndex(d => d.time <= Time.s_Time); i >= 0; i = destroyQueue.FindIndex(d => d.time <= Time.s_Time))
                {
                    Object obj = destroyQueue[i].obj;
                    destroyQueue.RemoveAt(i);
                    DestroyNow(obj);
                }
                if (pendingScene >= 0)
                {
                    int scene = pendingScene;
                    pendingScene = -1;
                    SceneManagement.SceneManager.LoadNow(scene);
                }
            }
            finally
            {
                inFrame = false;
            }
        }

        internal static bool InFrame => inFrame;

        internal static void UnloadScene()
        {
            foreach (GameObject go in Snapshot())
                if (go.transform.m_Parent == null && !go.dontDestroy && !go.destroyed)
                    DestroyNow(go);
        }

        // Destroys everything and clears the engine's state and time, for tests; the scene registry stays.
        public static void Reset()
        {
            Loading = false;
            foreach (GameObject go in Snapshot())
                if (go.transform.m_Parent == null && !go.destroyed)
                    DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingScene = -1;
            dirty = false;
            Time.Reset();
            Physics.Reset();
            SceneManagement.SceneManager.active = -1;
            PlayerPrefs.Unload();
        }
    }

    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_FixedTime, s_FixedUnscaled;
        internal static float s_Delta, s_UnscaledDelta, s_FixedUnscaledDelta = 0.02f;
        internal static bool inFixed;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;

        public static float time => (float)(inFixed ? s_FixedTime : s_Time);
        public static float deltaTime => inFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledTime => (float)(inFixed ? s_FixedUnscaled : s_Unscaled);
        public static float unscaledDeltaTime => inFixed ? s_FixedUnscaledDelta : s_UnscaledDelta;
        public static float fixedTime => (float)s_FixedTime;
        public static float fixedUnscaledTime => (float)s_FixedUnscaled;
        public static float fixedUnscaledDeltaTime => s_FixedUnscaledDelta;

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_FixedTime = s_FixedUnscaled = 0;
            s_Delta = s_UnscaledDelta = 0;
            s_FixedUnscaledDelta = fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            inFixed = false;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
