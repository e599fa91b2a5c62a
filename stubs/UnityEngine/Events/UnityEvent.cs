// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners, and the persistent calls
// a scene or prefab wires (target, method, fixed argument or the event's own), invoked first, as Unity does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal void InvokePersistent(params object[] args) { foreach (PersistentCall c in m_PersistentCalls.ToArray()) c.Invoke(args); }
    }

    /// <summary>A call wired in the inspector: a public method of target with no parameter, the fixed argument, or the event's argument.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (target == null) return;
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != method || ps.Length > 1) continue;
                if (ps.Length == 0 && argument == null) { m.Invoke(target, null); return; }
                if (ps.Length == 1 && argument != null) { m.Invoke(target, new[] { Convert.ChangeType(argument, ps[0].ParameterType, CultureInfo.InvariantCulture) }); return; }
                if (ps.Length == 1 && args.Length == 1 && ps[0].ParameterType.IsInstanceOfType(args[0])) { m.Invoke(target, args); return; }
            }
            Debug.LogError("No method " + method + " on " + target.GetType().Name + " for a persistent call");
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
        public void Invoke() { InvokePersistent(); foreach (UnityAction a in m_Listeners.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> a in m_Listeners.ToArray()) a(arg0); }
    }
}
