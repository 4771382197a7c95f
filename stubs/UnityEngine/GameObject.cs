// Stand-in for Unity's GameObject: Find, tag, layer, active, AddComponent/GetComponent(s)(InChildren), SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_keepOnLoad;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            Engine.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)m_components[0]; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value) { if (m_activeSelf != value) { m_activeSelf = value; Engine.OnActiveChanged(this); } }
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in transform.SelfAndDescendants()) t.gameObject.m_activeSelf = state;
            Engine.OnActiveChanged(this);
        }
        /// <summary>
        /// Compares the strings only, so a tag that was never defined simply gives false here,
        /// while Unity logs an error for it.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which poses the object as the clip stands at
        /// the given time.
        /// </summary>
        public void SampleAnimation(AnimationClip clip, float time) { }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }

        public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return m_components.FirstOrDefault(c => c.GetType().Name == type && !c.m_destroyed); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }
        public T[] GetComponents<T>() where T : Component { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component GetComponentInChildren(Type type)
        {
            return transform.SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy).Select(t => t.gameObject.GetComponent(type)).FirstOrDefault(c => c != null);
        }
        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in m_components.ToList())
                if (c is MonoBehaviour mb && !c.m_destroyed) received |= Messages.Invoke(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and every object is sent the message with
            // DontRequireReceiver, so no error is logged when nothing receives it, unlike Unity
            // with RequireReceiver.
            foreach (Transform t in transform.SelfAndDescendants().ToList()) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in Engine.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that was never defined gives an empty array here, unlike Unity, which throws
            // for it.
            return Engine.AllGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal override void DestroyInternal()
        {
            Transform t = transform;
            foreach (Transform child in t.m_children.ToList()) if (!child.gameObject.m_destroyed) child.gameObject.DestroyInternal();
            foreach (Component c in m_components.Skip(1).ToList()) if (!c.m_destroyed) c.DestroyInternal();
            t.SetParentKeepLocal(null);
            t.m_destroyed = true;
            base.DestroyInternal();
            Engine.Unregister(this);
        }
    }
}
