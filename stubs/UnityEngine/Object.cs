// Stand-in for Unity's engine (UnityEngine): objects, components, game objects, transforms and behaviours,
// with the Unity 3.x semantics the game's scripts rely on (fake null, deferred Destroy, per-object active flag).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_bDestroyed;
        string m_strName = "";

        public string name
        {
            get { Component c = this as Component; return c != null && c.m_GameObject != null ? c.m_GameObject.m_strName : m_strName; }
            set { Component c = this as Component; if (c != null && c.m_GameObject != null) c.m_GameObject.m_strName = value; else m_strName = value; }
        }

        public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null) && !exists.m_bDestroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool bX = !x, bY = !y;
            if (bX || bY) return bX && bY;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives only the name, whereas Unity's ToString also appends the type in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Host.DestroyLater(obj); }
        public static void DestroyObject(Object obj) { Host.DestroyLater(obj); }
        public static Object Instantiate(Object original) { return Host.Clone(original); }
        public static Object FindObjectOfType(Type type) { return Host.FindObjectOfType(type); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.transform.Root().gameObject.m_bDontDestroy = true;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored, so AddComponent never adds the required component, unlike
        /// Unity, which adds it automatically.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    /// <summary>
    /// Empty here, whereas Unity's AsyncOperation reports isDone and progress.
    /// </summary>
    public class AsyncOperation { }

    public sealed class Coroutine
    {
        internal IEnumerator m_It;
        internal MonoBehaviour m_Owner;
        internal object m_Wait;
        internal float m_fUntil;
        internal int m_iFrame;
        internal bool m_bDone;
    }

    public class WaitForSeconds
    {
        internal float m_fSeconds;
        public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public Renderer renderer { get { return m_GameObject.renderer; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

        public T GetComponentInChildren<T>() where T : Component
        {
            T c = GetComponent<T>();
            if (c) return c;
            foreach (Transform t in transform.m_Children)
            {
                c = t.GetComponentInChildren<T>();
                if (c) return c;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_bEnabled = true;

        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled == value) return;
                m_bEnabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.m_bAwoken && !m_bDestroyed && m_GameObject.m_bActive && m_GameObject.InScene)
                    Host.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken, m_bStarted;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
        public void Invoke(string methodName, float time) { Host.Invoke(this, methodName, time); }
        public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }
        public static void print(object message) { Debug.Log(message); }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_bActive = true, m_bPrefab, m_bDontDestroy;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Host.s_Roots.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        /// <summary>
        /// Read-only here, whereas Unity 3.x also lets active be set.
        /// </summary>
        public bool active { get { return m_bActive; } }
        internal bool InScene { get { return !m_bDestroyed && !m_Transform.Root().gameObject.m_bPrefab; } }

        public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_bDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_bDestroyed && c.GetType().Name == type) return c;
            return null;
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (!Host.s_bBuilding && m_bActive && InScene) Host.Awaken(c as MonoBehaviour);
            return c;
        }

        public void SetActiveRecursively(bool state)
        {
            if (m_bActive != state)
            {
                m_bActive = state;
                if (InScene && !Host.s_bBuilding)
                {
                    foreach (Component c in m_Components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb == null || mb.m_bDestroyed) continue;
                        if (state) Host.Awaken(mb);
                        else if (mb.m_bAwoken)
                        {
                            Host.StopCoroutines(mb);
                            if (mb.m_bEnabled) Host.Call(mb, "OnDisable");
                        }
                    }
                }
            }
            foreach (Transform t in m_Transform.m_Children.ToArray()) t.gameObject.SetActiveRecursively(state);
        }

        public void SendMessage(string methodName) { Host.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Host.SendMessage(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Host.SendMessage(this, methodName, value, true, options); }
        public static GameObject Find(string name) { return Host.Find(name); }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Read-only and ignores rotation: only each parent's position and scale are applied,
        /// whereas Unity also applies parent rotation and allows setting position.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (m_Parent == null) return localPosition;
                Vector3 p = m_Parent.position, s = m_Parent.lossyScale;
                return new Vector3(p.x + s.x * localPosition.x, p.y + s.y * localPosition.y, p.z + s.z * localPosition.z);
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return localScale;
                Vector3 s = m_Parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public Transform parent
        {
            get { return m_Parent; }
            // Keeps localPosition, so the world position moves with the new parent, whereas Unity
            // keeps the world position when parent is assigned.
            set
            {
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                else Host.s_Roots.Remove(this);
                m_Parent = value;
                if (value != null) value.m_Children.Add(this);
                else Host.s_Roots.Add(this);
            }
        }

        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        public void DetachChildren()
        {
            foreach (Transform t in m_Children.ToArray()) t.parent = null;
        }

        internal Transform Root() { return m_Parent == null ? this : m_Parent.Root(); }
    }
}
