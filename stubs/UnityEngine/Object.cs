// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour), Instantiate and Destroy. Only what the scripts call, with Unity's meaning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The type argument is dropped and AddComponent never reads this attribute. In Unity, adding a
    /// component also adds the components it requires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        internal bool destroyed;
        string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)Clone(original, null);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        static Object Clone(Object original, Transform parent)
        {
            if (original is Mesh m) return m.Copy();
            if (original is Material mat) return new Material(mat);
            GameObject go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(go, parent, map);
            copy.name = go.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (copy.activeInHierarchy) copy.Activate();
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneHierarchy(GameObject go, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name, go.transform is RectTransform);
            map[go] = copy;
            copy.layer = go.layer; copy.tag = go.tag; copy.activeSelfField = go.activeSelf;
            Transform src = go.transform, dst = copy.transform;
            map[src] = dst;
            if (src is RectTransform rs) ((RectTransform)dst).CopyFrom(rs);
            dst.SetParent(parent, false);
            dst.localPosition = src.localPosition; dst.localRotation = src.localRotation; dst.localScale = src.localScale;
            foreach (Component c in go.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = n;
                copy.Attach(n, false);
            }
            foreach (Transform child in src.children.ToList()) CloneHierarchy(child.gameObject, dst, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    // Non-public fields are copied only for types in UnityEngine namespaces.
                    // Unity's Instantiate also copies private fields marked with SerializeField.
                    if (!f.IsPublic && (t.Namespace == null || !t.Namespace.StartsWith("UnityEngine"))) continue;
                    object v = f.GetValue(from);
                    // Values of any other reference type, such as instances of a Serializable
                    // class, are not copied, so the copy keeps what its constructor set. Unity
                    // copies such serialized objects by value.
                    if (v == null || v.GetType().IsValueType || v is string || v is Object || v is IList) f.SetValue(to, CopyValue(v, map));
                }
            to.OnCloned(from);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                IList r = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) r.Add(CopyValue(e, map));
                return r;
            }
            return v;
        }

        /// <summary>At the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (IsNull(o)) return;
            Engine.pendingDestroy.Add(o);
        }
        public static void DestroyObject(Object o) { Destroy(o); }
        /// <summary>
        /// An empty body: Unity moves the object to a scene that is kept when other scenes load.
        /// Here the call changes nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.roots.Add(transform);
        }

        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy { get { return !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (!was && activeInHierarchy) Activate();
            else if (was && !activeInHierarchy) Deactivate();
        }

        internal void Activate()
        {
            foreach (Component c in components.ToList()) c.Activated();
            foreach (Transform t in transform.children.ToList()) if (t.gameObject.activeSelf) t.gameObject.Activate();
        }
        internal void Deactivate()
        {
            foreach (Component c in components.ToList()) c.Deactivated();
            foreach (Transform t in transform.children.ToList()) if (t.gameObject.activeSelf) t.gameObject.Deactivate();
        }

        internal void Attach(Component c, bool wake = true)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is RectTransform rt && !(transform is RectTransform))
            {
                components.Remove(transform);
                rt.ReplaceOf(transform);
                transform = rt;
                components.Remove(rt);
                components.Insert(0, rt);
                return;
            }
            if (wake && activeInHierarchy) c.Activated();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            if (t == typeof(RectTransform) && transform is RectTransform) return transform;
            // A UI graphic requires a RectTransform (Unity's RequireComponent): it comes first.
            if (typeof(UI.Graphic).IsAssignableFrom(t)) AddComponent(typeof(RectTransform));
            Component c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var res = new List<T>();
            Collect(this, includeInactive, res);
            return res.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> res)
        {
            if (!inactive && !g.activeInHierarchy) return;
            res.AddRange(g.components.OfType<T>());
            foreach (Transform c in g.transform.children) Collect(c.gameObject, inactive, res);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every primitive type gives the same 1 by 1 quad of two triangles with a
            // MeshCollider. Unity builds the matching shape, such as a sphere or cube, with a
            // collider of the fitting kind, such as a SphereCollider or BoxCollider.
            var go = new GameObject(type.ToString());
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            mesh.RecalculateNormals();
            mesh.name = type.ToString();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = Resources.GetBuiltinResource<Material>("Default-Material.mat");
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject?.transform; } }
        public override string name { get { return gameObject?.name; } set { if (gameObject != null) gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        internal virtual void Activated() { }
        internal virtual void Deactivated() { }
        internal virtual void OnCloned(Component from) { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.behaviours.Add(this);
                Engine.CallStart(this, "Awake");
            }
            if (enabled) Engine.Call(this, "OnEnable");
        }
        internal override void Deactivated()
        {
            Engine.coroutines.RemoveAll(c => c.owner == this);
            if (enabled) Engine.Call(this, "OnDisable");
        }

        /// <summary>
        /// The coroutine starts, and runs to its first yield, even when the GameObject is inactive.
        /// Unity logs an error and does not start a coroutine on an inactive GameObject.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready(bool endOfFrame)
        {
            switch (waiting)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= w.until;
                case WaitUntil u: return !endOfFrame && u.predicate();
                case Coroutine c: return !endOfFrame && c.done;
                default: return !endOfFrame;
            }
        }

        /// <summary>Runs the routine to its next yield; an exception ends it and is logged.</summary>
        internal void Step()
        {
            try { Resume(); } catch (Exception e) { done = true; Engine.Report(e); }
        }
        void Resume()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                waiting = y;
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds; internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}
