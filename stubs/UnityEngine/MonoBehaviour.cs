// Stand-in for Unity's UnityEngine.MonoBehaviour (life cycle, coroutines) and the yield instructions (Unity is not rebuilt here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledCalled, started, startQueued;

        /// <summary>Brings the script in line with its state: Awake and OnEnable on coming alive, OnDisable on going out.</summary>
        internal void Refresh(bool dying)
        {
            if (destroyed) return;
            bool active = !dying && gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Engine.live.Add(this);
                Engine.Call(this, "Awake");
                if (destroyed) return;
                active = gameObject.activeInHierarchy;
            }
            bool wanted = active && enabled;
            if (wanted && !enabledCalled)
            {
                enabledCalled = true;
                Engine.Call(this, "OnEnable");
                if (!started && !startQueued)
                {
                    startQueued = true;
                    Engine.pendingStart.Add(this);
                }
            }
            else if (!wanted && enabledCalled)
            {
                enabledCalled = false;
                Engine.Call(this, "OnDisable");
                if (!active) StopAllCoroutines();
            }
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            Engine.Forget(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Run(routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            // A method that is not found gives null here, so Invoke throws; Unity logs an error
            // instead and starts nothing.
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return Run((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
        }

        Coroutine Run(IEnumerator routine, string method)
        {
            if (!gameObject.activeInHierarchy || gameObject.isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, method);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine) => Stop(c => c.routine == routine);
        public void StopCoroutine(string methodName) => Stop(c => c.method == methodName);
        public void StopAllCoroutines() => Stop(c => true);

        void Stop(Predicate<Coroutine> match)
        {
            foreach (var c in Engine.coroutines)
                if (ReferenceEquals(c.owner, this) && match(c)) c.done = true;
        }

        /// <summary>Nothing here schedules an Invoke, so there is nothing to cancel.</summary>
        public void CancelInvoke() { }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string method;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float wakeTime;
        int wakeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            this.owner = owner;
            this.routine = routine;
            this.method = method;
            stack.Push(routine);
        }

        internal bool Ready => Engine.frame >= wakeFrame && (wait is WaitForSeconds ? Engine.time >= wakeTime - 1e-4f : !(wait is Coroutine c) || c.done);

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator (also a CustomYieldInstruction) runs nested.</summary>
        internal void Step()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    done = true;
                    Engine.Report(e);
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wakeFrame = Engine.frame + 1;
                if (wait is WaitForSeconds w) wakeTime = Engine.time + w.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Unity's base of waits checked each frame: the coroutine goes on when keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
}
