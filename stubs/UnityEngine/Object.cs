// Stand-in for Unity's Object: names, instance ids, Destroy at the end of the frame, DontDestroyOnLoad,
// Instantiate as a deep copy, and "== null" once destroyed, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public class Object
    {
        static int s_nextId = 1;
        readonly int m_id = s_nextId++;
        internal bool m_destroyed;
        string m_name;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override int GetHashCode() { return m_id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }

        static bool IsAlive(Object o) { return (object)o != null && !o.m_destroyed; }
        public static implicit operator bool(Object o) { return IsAlive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (!IsAlive(a)) return !IsAlive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of the hierarchy even when called on a child object or on a child's
            // component. Unity instead only accepts root game objects, or components on them, and
            // warns otherwise.
            if (go != null) go.transform.root.gameObject.m_keepOnLoad = true;
        }

        // Called when the object is really destroyed (components run OnDestroy, game objects take their children and components).
        internal virtual void DestroyInternal() { m_destroyed = true; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(go)) found.Add(go);
                    foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) found.Add(c);
                }
            return found.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); Cloner.ResetIdentity(o); return o; }
        internal void NewIdentity() { typeof(Object).GetField("m_id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, s_nextId++); m_destroyed = false; }
    }

    // Instantiate: a deep copy of a game object tree (references inside the tree point into the copy) or of a ScriptableObject.
    static class Cloner
    {
        internal static void ResetIdentity(Object o) { o.NewIdentity(); }

        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                GameObject copy = CloneTree(comp.gameObject, position, rotation);
                int index = comp.gameObject.m_components.IndexOf(comp);
                return copy.m_components[index];
            }
            if (original is GameObject go) return CloneTree(go, position, rotation);
            Object clone = original.ShallowCopy();
            clone.name = original.name + "(Clone)";
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CopyFields(clone, map);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyObjects(original, null, map);
            foreach (var pair in map.ToList())
                if (pair.Value is Component c) CopyFields(c, map);
            copy.name = original.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (GameObject g in copy.transform.SelfAndDescendants().Select(t => t.gameObject).ToList()) Engine.Register(g);
            foreach (GameObject g in copy.transform.SelfAndDescendants().Select(t => t.gameObject).ToList())
                foreach (Component c in g.m_components.ToList())
                    Engine.OnComponentAdded(c);
            return copy;
        }

        static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var go = (GameObject)original.ShallowCopy();
            go.m_components = new List<Component>();
            go.m_keepOnLoad = false;
            map[original] = go;
            foreach (Component c in original.m_components)
            {
                var cc = (Component)c.ShallowCopy();
                cc.m_gameObject = go;
                if (cc is MonoBehaviour mb) mb.ResetRuntimeState();
                go.m_components.Add(cc);
                map[c] = cc;
            }
            Transform t = go.transform;
            t.m_children = new List<Transform>();
            t.m_parent = null;
            if (parent != null) t.SetParentKeepLocal(parent);
            foreach (Transform child in original.transform.m_children.ToList())
                CopyObjects(child.gameObject, t, map);
            return go;
        }

        // Serialized fields of the copy: references into the original tree are remapped, serializable values are copied.
        internal static void CopyFields(object target, Dictionary<object, object> map)
        {
            // Every instance field declared outside this assembly is carried into the copy,
            // private and non-serialized ones included, and only delegate fields are cleared.
            // Unity's Instantiate copies serialized fields only, so the other fields of a Unity
            // clone start from their initializers.
            for (Type type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) { if (!f.IsInitOnly) f.SetValue(target, null); continue; }
                    object v = f.GetValue(target);
                    object nv = CopyValue(v, map);
                    if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object item in (IList)v) list.Add(CopyValue(item, map));
                return list;
            }
            // The map keeps instances that are shared in the original shared in the copy, and a
            // null field stays null. Unity's serializer copies each plain serializable reference
            // on its own (without SerializeReference) and fills null ones with new instances.
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(Object).Assembly && !(v is Delegate) && !(v is IEnumerator))
            {
                object copy = t.GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                map[v] = copy;
                CopyFields(copy, map);
                return copy;
            }
            return v;
        }
    }
}
