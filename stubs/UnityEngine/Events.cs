// Stand-in for Unity's UnityEngine.Events: UnityEvent, UnityEvent<T0>, UnityAction (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent listeners stand for the ones set in the Inspector: Instantiate copies them (pointed at the clone's objects);
    /// runtime listeners (AddListener) are not copied, as in Unity.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new List<Delegate>();
        internal readonly List<Delegate> runtime = new List<Delegate>();

        /// <summary>Removes the listeners added at run time; those set in the Inspector stay, as in Unity.</summary>
        public void RemoveAllListeners() => runtime.Clear();

        internal void Raise(Action<Delegate> call)
        {
            foreach (var d in persistent.Concat(runtime).ToArray())
                if (!(d.Target is Object o) || o) call(d);
        }

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in persistent) copy.persistent.Add(Remap(d, map));
            return copy;
        }

        static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            object target = d.Target;
            if (target is Object o) target = map.TryGetValue(o, out var mapped) ? mapped : o;
            else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                target = RuntimeHelpers.GetUninitializedObject(d.Target.GetType());
                foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    f.SetValue(target, f.GetValue(d.Target) is Object v && map.TryGetValue(v, out var m) ? m : f.GetValue(d.Target));
            }
            return ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This stub has no RemoveListener, which Unity's UnityEvent has.
        /// </summary>
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke() => Raise(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => Raise(d => ((UnityAction<T0>)d)(arg0));
    }
}
