// Stand-in for Unity's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the things a coroutine can yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal long waitSeq;
        internal float until;
        internal bool done;
    }

    /// <summary>Waits the given game seconds (scaled time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        /// <summary>Waits this many game seconds.</summary>
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Waits until the end of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits until after the next FixedUpdate.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        /// <summary>True while the coroutine should keep waiting.</summary>
        public abstract bool keepWaiting { get; }

        /// <summary>Always null.</summary>
        public object Current => null;

        /// <summary>Returns keepWaiting.</summary>
        public bool MoveNext() => keepWaiting;

        /// <summary>No-op.</summary>
        public virtual void Reset()
        {
        }
    }

    /// <summary>An operation that completes later (scene loads, web requests).</summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;

        /// <summary>Whether the operation has finished.</summary>
        public bool isDone { get; private set; }

        /// <summary>Progress 0..1.</summary>
        public float progress { get; internal set; }

        /// <summary>Raised when done; a handler added after completion runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    onCompleted += value;
                }
            }
            remove => onCompleted -= value;
        }

        /// <summary>Marks the operation done and raises completed (for the stand-ins).</summary>
        internal void Finish()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            progress = 1f;
            var handlers = onCompleted;
            onCompleted = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>The operation of Object.InstantiateAsync.</summary>
    public class AsyncInstantiateOperation<T> : AsyncOperation
    {
        /// <summary>The clones.</summary>
        public T[] Result { get; internal set; }
    }
}
