// Stand-in for the Unity engine: not the engine. Coroutine: a routine the loop runs from yield to yield;
// yielding it from another coroutine waits until it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            OtherCoroutine,
        }

        internal readonly MonoBehaviour owner;
        // The routine and the nested routines it yielded, innermost on top.
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal bool finished;
        internal WaitKind waitKind;
        // The frame in which it last yielded: a wait for the next frame or for time ends after it.
        internal int yieldFrame;
        internal float resumeTime;
        // For WaitKind.EndOfFrame: the frame at whose end it goes on.
        internal int endOfFrameTarget;
        internal Coroutine awaited;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        // Whether its wait is over in the current phase of the frame.
        internal bool IsReady(bool endOfFramePhase)
        {
            switch (waitKind)
            {
                case WaitKind.EndOfFrame:
                    return endOfFramePhase && Time.frameCount >= endOfFrameTarget;
                case WaitKind.Seconds:
                    return !endOfFramePhase && Time.frameCount > yieldFrame && Time.time >= resumeTime;
                case WaitKind.OtherCoroutine:
                    return !endOfFramePhase && (awaited == null || awaited.finished);
                default:
                    return !endOfFramePhase && Time.frameCount > yieldFrame;
            }
        }

        // Runs the routine to its next yield (or its end). An exception ends it and is logged.
        internal void Step()
        {
            while (!finished)
            {
                if (routines.Count == 0)
                {
                    finished = true;
                    return;
                }
                IEnumerator top = routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    finished = true;
                    Debug.LogException(e);
                    return;
                }
                if (finished)
                    return;
                if (!more)
                {
                    routines.Pop();
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    routines.Push(nested);
                    continue;
                }
                Wait(current);
                return;
            }
        }

        private void Wait(object instruction)
        {
            yieldFrame = Time.frameCount;
            awaited = null;
            if (instruction is WaitForSeconds waitForSeconds)
            {
                waitKind = WaitKind.Seconds;
                resumeTime = Time.time + waitForSeconds.seconds;
            }
            else if (instruction is WaitForEndOfFrame)
            {
                waitKind = WaitKind.EndOfFrame;
                endOfFrameTarget = EngineLoop.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
            }
            else if (instruction is Coroutine other)
            {
                waitKind = WaitKind.OtherCoroutine;
                awaited = other;
            }
            else
            {
                // null, or anything else: the next frame.
                waitKind = WaitKind.NextFrame;
            }
        }
    }
}
