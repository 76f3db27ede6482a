// Replacement for the device library MvdsRpc (no registry serves it): scheduler jobs, their
// states and the event arguments the scheduler raises.
using System;
using System.Threading;
using MvdsRpc.SxRpc;

namespace MvdsRpc.Scheduler
{
    public enum SxsJobState
    {
        Waiting,
        Running,
        Passed,
        Failed,
        Completed,
        Aborted,
        Fatal
    }

    public enum SxrpcSchedulerEventCode
    {
        Passed,
        Failed,
        AuthFailed
    }

    public class SxrpcSchedulerEventArgs : EventArgs
    {
        public SxrpcSchedulerEventCode Code { get; }
        public SxsJob Job { get; }
        public SxRpcResultCode SxRpcCode { get; }

        internal SxrpcSchedulerEventArgs(SxrpcSchedulerEventCode code, SxsJob job, SxRpcResultCode sxRpcCode)
        {
            Code = code;
            Job = job;
            SxRpcCode = sxRpcCode;
        }
    }

    public class SxsJobEventArgs : EventArgs
    {
        public SxsJob Job { get; }

        internal SxsJobEventArgs(SxsJob job)
        {
            Job = job;
        }
    }

    public abstract class SxsJob
    {
        private static long _lastId;
        private volatile SxsJobState _state = SxsJobState.Waiting;

        public long Id { get; }
        public int Priority { get; }
        public SxsJob RelatedJob { get; internal set; }

        public SxsJobState State
        {
            get => _state;
            internal set => _state = value;
        }

        /// <summary>
        /// Retries after a failed try; below 0 means the scheduler's CommunicationRetryCount.
        /// </summary>
        public int RetryLimit { get; set; } = -1;

        public bool IsSystemJob { get; set; }

        public event EventHandler<SxsJobEventArgs> OnJobCompleteEvent;

        // Scheduler bookkeeping, touched only under the scheduler's lock.
        internal int Attempts;
        internal long DueAtMs;

        internal SxsJob(int priority)
        {
            Id = Interlocked.Increment(ref _lastId);
            Priority = priority;
        }

        internal abstract SxRpcResultCode Run();

        internal void RaiseJobComplete()
        {
            OnJobCompleteEvent?.Invoke(this, new SxsJobEventArgs(this));
        }
    }

    public class SxRpcJob : SxsJob
    {
        public SxRpcRequest Request { get; }

        public SxRpcJob(int priority, SxRpcRequest request)
            : base(priority)
        {
            Request = request ?? throw new ArgumentNullException(nameof(request));
        }

        internal override SxRpcResultCode Run()
        {
            return Request.Execute();
        }
    }
}
