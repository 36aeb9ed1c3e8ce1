// Stand-in for Unity Addressables' ResourceManagement types: operation handles, status, download
// status, resource locations, SceneInstance and RemoteProviderException.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>State of an operation.</summary>
    public enum AsyncOperationStatus
    {
        /// <summary>Still running.</summary>
        None,
        /// <summary>Finished with a result.</summary>
        Succeeded,
        /// <summary>Finished with OperationException.</summary>
        Failed
    }

    /// <summary>Bytes of a download.</summary>
    public struct DownloadStatus
    {
        /// <summary>Bytes to download.</summary>
        public long TotalBytes;
        /// <summary>Bytes downloaded so far.</summary>
        public long DownloadedBytes;
        /// <summary>True when the operation is over.</summary>
        public bool IsDone;

        /// <summary>0..1; 1 once done when there was nothing to download.</summary>
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    /// <summary>One running operation; it finishes on the frame loop after its game-time duration.</summary>
    internal class Operation
    {
        private readonly List<(Delegate key, Action run)> callbacks = new List<(Delegate, Action)>();
        private float start;
        private float duration;
        public object Result;
        public Exception Exception;
        public AsyncOperationStatus Status;
        public long TotalBytes;

        /// <summary>0..1 over the duration, 1 when done.</summary>
        public float Progress => Status != AsyncOperationStatus.None ? 1f
            : duration <= 0f ? 0f : Mathf.Clamp01((Time.time - start) / duration);

        /// <summary>Starts an operation that runs work after seconds of game time (at the earliest next frame).</summary>
        public static Operation Run(float seconds, long totalBytes, Func<object> work)
        {
            var op = new Operation { start = Time.time, duration = seconds, TotalBytes = totalBytes };
            StandIns.PluginFrames.Add(() =>
            {
                if (Time.time - op.start < op.duration)
                {
                    return false;
                }
                try
                {
                    op.Finish(work(), null);
                }
                catch (Exception e)
                {
                    op.Finish(null, e);
                }
                return true;
            });
            return op;
        }

        private void Finish(object result, Exception error)
        {
            Result = result;
            Exception = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            foreach (var callback in callbacks.ToArray())
            {
                callback.run();
            }
        }

        public void AddCallback(Delegate key, Action run)
        {
            if (Status != AsyncOperationStatus.None)
            {
                run();
                return;
            }
            callbacks.Add((key, run));
        }

        public void RemoveCallback(Delegate key) => callbacks.RemoveAll(c => c.key == key);

        public DownloadStatus GetDownloadStatus() => new DownloadStatus
        {
            TotalBytes = TotalBytes, DownloadedBytes = (long)(TotalBytes * Progress), IsDone = Status != AsyncOperationStatus.None
        };
    }

    /// <summary>Handle of an untyped operation.</summary>
    public struct AsyncOperationHandle
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        /// <summary>True when finished.</summary>
        public bool IsDone => op.Status != AsyncOperationStatus.None;
        /// <summary>Current status.</summary>
        public AsyncOperationStatus Status => op.Status;
        /// <summary>The result (null until done or on failure).</summary>
        public object Result => op.Result;
        /// <summary>The failure, or null.</summary>
        public Exception OperationException => op.Exception;

        /// <summary>Bytes downloaded so far.</summary>
        public DownloadStatus GetDownloadStatus() => op.GetDownloadStatus();
    }

    /// <summary>Handle of an operation with a typed result.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        /// <summary>True when finished.</summary>
        public bool IsDone => op.Status != AsyncOperationStatus.None;
        /// <summary>Current status.</summary>
        public AsyncOperationStatus Status => op.Status;
        /// <summary>The result (default until done or on failure).</summary>
        public TObject Result => op.Result is TObject result ? result : default;
        /// <summary>The failure, or null.</summary>
        public Exception OperationException => op.Exception;
        /// <summary>0..1 progress.</summary>
        public float PercentComplete => op.Progress;
        /// <summary>False for a default handle, which names no operation.</summary>
        public bool IsValid() => op != null;

        /// <summary>Raised on the frame the operation finishes (at once if it already has).</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var handle = this;
                op.AddCallback(value, () => value(handle));
            }
            remove => op.RemoveCallback(value);
        }

        /// <summary>The untyped view of the same operation.</summary>
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>Where a key's content lives.</summary>
    public interface IResourceLocation
    {
        /// <summary>The key.</summary>
        string PrimaryKey { get; }
        /// <summary>Type of the content.</summary>
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>A scene loaded through Addressables (the content type of scene keys).</summary>
    public struct SceneInstance
    {
    }
}

namespace UnityEngine.ResourceManagement.Exceptions
{
    /// <summary>Result of the web request behind a failed remote load.</summary>
    public class UnityWebRequestResult
    {
        /// <summary>The request's error text.</summary>
        public string Error { get; }

        /// <summary>A result with that error.</summary>
        public UnityWebRequestResult(string error)
        {
            Error = error;
        }
    }

    /// <summary>A remote bundle could not be downloaded.</summary>
    public class RemoteProviderException : Exception
    {
        /// <summary>The failed request.</summary>
        public UnityWebRequestResult WebRequestResult { get; }

        /// <summary>A failure for a location.</summary>
        public RemoteProviderException(string message, IResourceLocation location, UnityWebRequestResult result)
            : base($"{message} : {location?.PrimaryKey}, Error: {result?.Error}")
        {
            WebRequestResult = result;
        }
    }
}
