// Stand-in for the host: UnityEngine's MonoBehaviour, coroutines and yield instructions (the engine can't be had here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines run as a stack of enumerators. StartCoroutine registers each one with its owner
    /// and with FrameLoop, then steps it straight away to its first yield. Advance records the
    /// yield frame and what kind of wait was yielded; FrameLoop then asks Ready for each phase of
    /// the frame and advances the coroutine again. Stop and Finish mark the coroutine done, empty
    /// its stack and remove it from the owner's list.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines;

        // Runs the routine at once up to its first yield, then from the frame loop (after Update) as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            (m_Coroutines ??= new List<Coroutine>()).Add(co);
            FrameLoop.AddCoroutine(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine co in m_Coroutines.ToArray()) co.Stop();
            m_Coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        /// <summary>
        /// There is no constructor taking seconds here, unlike Unity's WaitForSeconds(float) and
        /// WaitForSecondsRealtime(float), so m_Seconds stays 0 and the wait ends on the next frame.
        /// </summary>
        internal readonly float m_Seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_Seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, ScaledTime, RealTime, EndOfFrame, FixedUpdate, Other }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal int m_YieldFrame;
        internal double m_Until;
        internal Coroutine m_Other;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            stack.Clear();
            m_Owner.m_Coroutines?.Remove(this);
        }

        // Whether the routine may go on now, in the given phase of the frame.
        internal bool Ready(Wait phase)
        {
            switch (m_Wait)
            {
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                case Wait.NextFrame: return phase == Wait.NextFrame && Time.frameCount > m_YieldFrame;
                case Wait.ScaledTime: return phase == Wait.NextFrame && Time.frameCount > m_YieldFrame && Time.s_time >= m_Until - 1e-6;
                case Wait.RealTime: return phase == Wait.NextFrame && Time.frameCount > m_YieldFrame && Time.s_realtime >= m_Until - 1e-6;
                case Wait.Other: return phase == Wait.NextFrame && (m_Other == null || m_Other.m_Done);
            }
            return false;
        }

        // Steps the routine (and the routines it yields) until it waits or ends.
        internal void Advance()
        {
            while (!m_Done)
            {
                if (stack.Count == 0) { Finish(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (m_Done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                m_YieldFrame = Time.frameCount;
                switch (y)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        m_Wait = Wait.Other; m_Other = other;
                        return;
                    case WaitForSeconds w:
                        m_Wait = Wait.ScaledTime; m_Until = Time.s_time + w.m_Seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        m_Wait = Wait.RealTime; m_Until = Time.s_realtime + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_Wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        m_Wait = Wait.FixedUpdate;
                        return;
                    default:
                        m_Wait = Wait.NextFrame;
                        return;
                }
            }
        }

        private void Finish()
        {
            m_Done = true;
            stack.Clear();
            m_Owner.m_Coroutines?.Remove(this);
        }
    }
}
