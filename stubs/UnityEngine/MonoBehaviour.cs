// Stand-in for Unity's MonoBehaviour, ScriptableObject, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour m_owner;
        internal readonly string m_methodName;
        internal object m_waitFor;
        internal float m_resumeTime;
        internal bool m_done;
        internal int m_lastStepFrame = -1;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_stack.Push(routine);
            m_methodName = methodName;
        }

        // Runs the routine until its next yield; returns false when it has finished.
        internal bool Step()
        {
            m_lastStepFrame = Time.frameCount;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext()) { m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_waitFor = y;
                if (y is WaitForSeconds w) m_resumeTime = Time.time + w.m_seconds;
                return true;
            }
            m_done = true;
            return false;
        }

        // What the routine waits for: null (next frame), WaitForSeconds, WWW, AsyncOperation, another Coroutine,
        // WaitForFixedUpdate or WaitForEndOfFrame (those two are resumed by the frame loop at their point).
        internal bool IsReady()
        {
            switch (m_waitFor)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= m_resumeTime;
                case WWW www: return www.isDone;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.m_done;
                case WaitForFixedUpdate _: return false;
                case WaitForEndOfFrame _: return false;
                default: return true;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_startRunning;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<KeyValuePair<string, float>> m_invokes = new List<KeyValuePair<string, float>>();
        internal List<float> m_invokeRepeat = new List<float>();
        internal int m_guiDepth;

        public bool useGUILayout { get; set; } = true;

        internal void ResetRuntimeState()
        {
            m_awoken = m_started = m_startRunning = false;
            m_coroutines = new List<Coroutine>();
            m_invokes = new List<KeyValuePair<string, float>>();
            m_invokeRepeat = new List<float>();
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutineInternal(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutineInternal((IEnumerator)m.Invoke(this, args), methodName);
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

        internal Coroutine StartCoroutineInternal(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            var c = new Coroutine(this, routine, methodName);
            if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return c; }
            m_coroutines.Add(c);
            Engine.Guard(() => { if (!c.Step()) m_coroutines.Remove(c); }, this);
            return c;
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_coroutines.Where(c => c.m_methodName == methodName).ToList()) { c.m_done = true; m_coroutines.Remove(c); }
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_coroutines.Where(c => c.m_stack.Contains(routine)).ToList()) { c.m_done = true; m_coroutines.Remove(c); }
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.m_done = true; m_coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines) c.m_done = true; m_coroutines.Clear(); }

        public void Invoke(string methodName, float time) { m_invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time)); m_invokeRepeat.Add(-1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
            m_invokeRepeat.Add(repeatRate);
        }
        public void CancelInvoke() { m_invokes.Clear(); m_invokeRepeat.Clear(); }
        public void CancelInvoke(string methodName)
        {
            for (int i = m_invokes.Count - 1; i >= 0; i--)
                if (m_invokes[i].Key == methodName) { m_invokes.RemoveAt(i); m_invokeRepeat.RemoveAt(i); }
        }
        public bool IsInvoking(string methodName) { return m_invokes.Any(p => p.Key == methodName); }

        internal void RunInvokes()
        {
            for (int i = 0; i < m_invokes.Count; i++)
            {
                if (Time.time < m_invokes[i].Value) continue;
                string method = m_invokes[i].Key;
                float repeat = m_invokeRepeat[i];
                if (repeat > 0) m_invokes[i] = new KeyValuePair<string, float>(method, m_invokes[i].Value + repeat);
                else { m_invokes.RemoveAt(i); m_invokeRepeat.RemoveAt(i); i--; }
                // A name with no matching method is skipped here without a message (and a
                // repeating entry keeps coming due), whereas Unity logs an error that the method
                // couldn't be called.
                Messages.Invoke(this, method, null);
            }
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            so.name = "";
            Messages.Invoke(so, "Awake", null);
            Messages.Invoke(so, "OnEnable", null);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className) { return CreateInstance(Engine.FindType(className)); }
    }

    // Messages found by name on the component's class and its bases, private ones too, as Unity does.
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_cache[(type, name)] = m;
            return m;
        }

        public static bool Has(object target, string name) { return Find(target.GetType(), name) != null; }

        // Calls the message; a routine that returns IEnumerator runs as a coroutine. Returns whether a receiver existed.
        public static bool Invoke(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value };
            if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value))
                args[0] = Convert.ChangeType(value, ps[0].ParameterType);
            Engine.Guard(() =>
            {
                object r = m.Invoke(m.IsStatic ? null : target, args);
                if (r is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutineInternal(routine, name);
            }, target as Object);
            return true;
        }
    }
}
