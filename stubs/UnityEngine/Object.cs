// Stand-in for the UnityEngine scene: Object, GameObject, Component, Behaviour, MonoBehaviour and
// Transform, with only the members the project's files call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static int nextId;
        internal int id = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        public virtual string name { get; set; }
        public int GetInstanceID() { return id; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        /// <summary>As in the engine, a missing or destroyed object is false and equals null.</summary>
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) || !Alive(b)) return Alive(a) == Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && !Alive(this); }
        public override int GetHashCode() { return id; }

        /// <summary>As in the engine, the object is destroyed at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (!ReferenceEquals(o, null)) EngineHost.destroyed.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                go.transform.parent = null;
                EngineHost.roots.Remove(go);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    foreach (Component c in t.gameObject.components) { c.destroyed = true; t.gameObject.destroyed = true; }
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        /// <summary>A copy of the object with its children and components, placed at the scene's root.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            // The copy keeps the source's name, while Unity's Instantiate adds "(Clone)" to the
            // name of the copied object.
            GameObject copy = Clone(source, null);
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            copy.transform.localScale = source.transform.lossyScale;
            if (original is Component comp) return (T)(Object)copy.components[source.components.IndexOf(comp)];
            return (T)(Object)copy;
        }

        static GameObject Clone(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.activeSelf = source.activeSelf;
            copy.components.Clear();
            foreach (Component c in source.components)
            {
                Component cc = c.Copy(copy);
                copy.components.Add(cc);
                if (cc is Transform t) copy.transform = t;
                if (cc is MonoBehaviour mb) EngineHost.Add(mb);
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            if (parent != null) { EngineHost.roots.Remove(copy); copy.transform.parentTransform = parent; parent.children.Add(copy.transform); }
            foreach (Transform child in source.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineHost.roots.Add(this);
        }

        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// This only sets the flag and calls no OnEnable or OnDisable, unlike Unity's SetActive.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.Add(mb);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (!includeInactive && !activeInHierarchy) return found.ToArray();
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        /// <summary>The first active object of the scene with that name, or null.</summary>
        public static GameObject Find(string name)
        {
            // Names are compared whole, so "Parent/Child" finds nothing here, while Unity's
            // GameObject.Find follows a name containing '/' as a path.
            foreach (GameObject root in EngineHost.roots.ToArray())
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                    if (t.gameObject.name == name) return t.gameObject;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual Component Copy(GameObject owner)
        {
            // The fields are copied shallowly, so references the source held to objects in its own
            // hierarchy still point at the originals, whereas Unity's Instantiate points them at
            // the matching copies.
            Component c = (Component)MemberwiseClone();
            c.id = System.Threading.Interlocked.Increment(ref nextId);
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it calls no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int lastFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            // A name with no matching method leaves m null, so Invoke throws here, while Unity
            // logs an error and starts nothing.
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        /// <summary>Calls the named engine message (Awake, Start, Update, ...) if this class has it.</summary>
        internal void Message(string method, params object[] args)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(this, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>Setting the parent keeps the world position, rotation and scale, as the engine does.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                if (parentTransform != null) parentTransform.children.Remove(this); else EngineHost.roots.Remove(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this); else EngineHost.roots.Add(gameObject);
                position = p;
                rotation = r;
                Vector3 ps = value == null ? new Vector3(1, 1, 1) : value.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set
            {
                if (parentTransform == null) { localPosition = value; return; }
                Vector3 l = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), s = parentTransform.lossyScale;
                localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
            }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

        /// <summary>A child by name or by a path such as "AdContainer/AdImage", inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
