// Stand-in for the Unity engine (UnityEngine): coroutines and what they wait for (YieldInstruction,
// Coroutine, WaitForSeconds on scaled time, WaitForSecondsRealtime, WaitForEndOfFrame, AsyncOperation,
// null for the next frame, a nested IEnumerator), run by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// <summary>
    /// Derives from YieldInstruction in this stub, while Unity's WaitForSecondsRealtime derives
    /// from CustomYieldInstruction and exposes waitTime and keepWaiting, which this stub lacks.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSecondsRealtime(float time) { m_seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;

        public bool isDone { get { return m_isDone; } }
        /// <summary>
        /// Only 0 or 1 here, whereas Unity's progress rises through fractions while loading, and
        /// this stub has none of Unity's completed event or allowSceneActivation.
        /// </summary>
        public float progress { get { return m_isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, Realtime, EndOfFrame, Coroutine, Operation }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_finished;
        internal Wait m_wait;
        internal int m_frame;            // frame of the yield (NextFrame, Seconds, Realtime); frame to run (EndOfFrame)
        internal float m_until;
        internal AsyncOperation m_operation;
        readonly List<Coroutine> m_waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_routine = routine;
            m_methodName = methodName;
            m_stack.Push(routine);
        }

        internal void Finish()
        {
            if (m_finished) return;
            m_finished = true;
            m_owner.m_coroutines.Remove(this);
            foreach (Coroutine waiter in m_waiters.ToArray()) {
                if (!waiter.m_finished && waiter.m_wait == Wait.Coroutine) waiter.Step();
            }
            m_waiters.Clear();
        }

        // Runs the coroutine up to its next yield.
        internal void Step()
        {
            while (!m_finished) {
                if (!Object.IsAlive(m_owner) || !m_owner.m_gameObject.activeInHierarchy) {
                    Finish();
                    return;
                }
                IEnumerator top = m_stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (m_finished) return;
                if (!moved) {
                    m_stack.Pop();
                    if (m_stack.Count == 0) {
                        Finish();
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                m_frame = Time.frameCount;
                switch (yielded) {
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    case WaitForSeconds seconds:
                        m_wait = Wait.Seconds;
                        m_until = Time.time + seconds.m_seconds;
                        return;
                    case WaitForSecondsRealtime realtime:
                        m_wait = Wait.Realtime;
                        m_until = Time.unscaledTime + realtime.m_seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_wait = Wait.EndOfFrame;
                        m_frame = Coroutines.inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case Coroutine other:
                        if (other.m_finished) {
                            m_wait = Wait.NextFrame;
                        } else {
                            m_wait = Wait.Coroutine;
                            other.m_waiters.Add(this);
                        }
                        return;
                    case AsyncOperation operation:
                        m_wait = Wait.Operation;
                        m_operation = operation;
                        return;
                    default:
                        m_wait = Wait.NextFrame;
                        return;
                }
            }
        }

        internal bool ReadyAfterUpdate()
        {
            switch (m_wait) {
                case Wait.NextFrame: return m_frame < Time.frameCount;
                case Wait.Seconds: return m_frame < Time.frameCount && Time.time >= m_until;
                case Wait.Realtime: return m_frame < Time.frameCount && Time.unscaledTime >= m_until;
                case Wait.Operation: return m_operation.m_isDone;
                default: return false;
            }
        }
    }

    // The running coroutines, resumed by the player loop.
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) {
                Debug.LogError("Coroutine continue failure");
                return null;
            }
            if (!owner.m_gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            owner.m_coroutines.Add(c);
            running.Add(c);
            c.Step();
            return c;
        }

        // After Update: next-frame, WaitForSeconds, WaitForSecondsRealtime and AsyncOperation waits.
        internal static void ResumeAfterUpdate()
        {
            int count = running.Count;
            for (int i = 0; i < count; i++) {
                Coroutine c = running[i];
                if (!c.m_finished && c.ReadyAfterUpdate()) c.Step();
            }
        }

        internal static void ResumeAtEndOfFrame()
        {
            inEndOfFrame = true;
            try {
                int count = running.Count;
                for (int i = 0; i < count; i++) {
                    Coroutine c = running[i];
                    if (!c.m_finished && c.m_wait == Coroutine.Wait.EndOfFrame && c.m_frame <= Time.frameCount) c.Step();
                }
            } finally {
                inEndOfFrame = false;
            }
        }

        internal static void Compact() { running.RemoveAll(c => c.m_finished); }

        internal static void Clear()
        {
            foreach (Coroutine c in running) c.m_finished = true;
            running.Clear();
            inEndOfFrame = false;
        }
    }
}
