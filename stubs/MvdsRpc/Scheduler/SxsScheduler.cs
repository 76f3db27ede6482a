// Replacement for the device library MvdsRpc (no registry serves it): runs jobs on worker
// threads by priority, retries failed ones, keeps chained jobs in order and reports each end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MvdsRpc.Scheduler
{
    public class SxsScheduler
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly object _lock = new object();
        // Arrival order; a job stays here until its events have been raised.
        private readonly List<SxsJob> _jobs = new List<SxsJob>();
        private volatile int _retryCount = 3;
        private volatile int _retryInterval = 30;

        public event EventHandler<SxrpcSchedulerEventArgs> OnJobStateChangeEvent;

        public int CommunicationRetryCount
        {
            get => _retryCount;
            set => _retryCount = value;
        }

        /// <summary>
        /// Seconds between the tries of a failing job.
        /// </summary>
        public int CommunicationRetryInterval
        {
            get => _retryInterval;
            set => _retryInterval = value;
        }

        /// <summary>
        /// A snapshot, in arrival order.
        /// </summary>
        public IEnumerable<SxsJob> JobList
        {
            get
            {
                lock (_lock)
                {
                    return _jobs.ToArray();
                }
            }
        }

        public void StartProcess(int threadCount)
        {
            for (int i = 0; i < threadCount; i++)
            {
                var worker = new Thread(WorkerLoop) { IsBackground = true, Name = "SxsScheduler worker " + i };
                worker.Start();
            }
        }

        public void AddNewJob(SxsJob job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            AddChainedNewJobs(new[] { job });
        }

        /// <summary>
        /// Each job runs only after the one before it (its RelatedJob) passed.
        /// </summary>
        public void AddChainedNewJobs(SxsJob[] jobs)
        {
            if (jobs == null) throw new ArgumentNullException(nameof(jobs));
            if (jobs.Any(j => j == null)) throw new ArgumentException("A job is null.", nameof(jobs));

            lock (_lock)
            {
                for (int i = 0; i < jobs.Length; i++)
                {
                    jobs[i].RelatedJob = i > 0 ? jobs[i - 1] : null;
                    jobs[i].State = SxsJobState.Waiting;
                    jobs[i].Attempts = 0;
                    jobs[i].DueAtMs = 0;
                    _jobs.Add(jobs[i]);
                }
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// A waiting job is dropped without events; a running one, or one whose events are being
        /// raised, becomes Aborted. Either way the jobs chained after it end Aborted.
        /// </summary>
        public void CancelJob(SxsJob job)
        {
            if (job == null) return;

            lock (_lock)
            {
                if (!_jobs.Contains(job)) return;

                switch (job.State)
                {
                    case SxsJobState.Waiting:
                        job.State = SxsJobState.Aborted;
                        _jobs.Remove(job);
                        break;
                    case SxsJobState.Running:
                    case SxsJobState.Passed:
                    case SxsJobState.Failed:
                    case SxsJobState.Fatal:
                        job.State = SxsJobState.Aborted;
                        break;
                    default:
                        return;
                }

                AbortChain(job);
                Monitor.PulseAll(_lock);
            }
        }

        private void WorkerLoop()
        {
            while (true)
            {
                SxsJob job;
                lock (_lock)
                {
                    while ((job = PickJob()) == null)
                    {
                        Monitor.Wait(_lock, 100);
                    }
                    job.State = SxsJobState.Running;
                }

                RunJob(job);
            }
        }

        /// <summary>
        /// The due waiting job whose RelatedJob (if any) is Completed, highest priority first,
        /// then the earliest to arrive. Called under the lock.
        /// </summary>
        private SxsJob PickJob()
        {
            long now = Clock.ElapsedMilliseconds;
            SxsJob best = null;
            foreach (var job in _jobs)
            {
                if (job.State != SxsJobState.Waiting || job.DueAtMs > now) continue;
                if (job.RelatedJob != null && job.RelatedJob.State != SxsJobState.Completed) continue;
                if (best == null || job.Priority > best.Priority) best = job;
            }
            return best;
        }

        private void RunJob(SxsJob job)
        {
            SxRpcResultCode code;
            bool fatal = false;
            try
            {
                code = job.Run();
            }
            catch (Exception e)
            {
                Console.WriteLine("SxsScheduler: job " + job.Id + " threw: " + e.Message);
                code = SxRpcResultCode.InvalidResponse;
                fatal = true;
            }

            SxrpcSchedulerEventCode eventCode;
            lock (_lock)
            {
                job.Attempts++;
                if (job.State == SxsJobState.Aborted)
                {
                    // Cancelled while running: no events.
                    Finish(job);
                    return;
                }

                if (fatal)
                {
                    job.State = SxsJobState.Fatal;
                    eventCode = SxrpcSchedulerEventCode.Failed;
                }
                else if (code == SxRpcResultCode.Success)
                {
                    job.State = SxsJobState.Passed;
                    eventCode = SxrpcSchedulerEventCode.Passed;
                }
                else if (code == SxRpcResultCode.AuthFailed)
                {
                    job.State = SxsJobState.Failed;
                    eventCode = SxrpcSchedulerEventCode.AuthFailed;
                }
                else
                {
                    int limit = job.RetryLimit >= 0 ? job.RetryLimit : CommunicationRetryCount;
                    if (job.Attempts <= limit)
                    {
                        job.State = SxsJobState.Waiting;
                        job.DueAtMs = Clock.ElapsedMilliseconds + CommunicationRetryInterval * 1000L;
                        Monitor.PulseAll(_lock);
                        return;
                    }
                    job.State = SxsJobState.Failed;
                    eventCode = SxrpcSchedulerEventCode.Failed;
                }
            }

            // Handlers may call back into the scheduler, so no lock is held here.
            try
            {
                OnJobStateChangeEvent?.Invoke(this, new SxrpcSchedulerEventArgs(eventCode, job, code));
            }
            catch (Exception e)
            {
                Console.WriteLine("SxsScheduler: OnJobStateChangeEvent handler threw: " + e.Message);
            }
            try
            {
                job.RaiseJobComplete();
            }
            catch (Exception e)
            {
                Console.WriteLine("SxsScheduler: OnJobCompleteEvent handler threw: " + e.Message);
            }

            lock (_lock)
            {
                Finish(job);
            }
        }

        /// <summary>
        /// A passed job becomes Completed so its chain may run; any other end aborts the chain.
        /// Then the job leaves the list. Called under the lock.
        /// </summary>
        private void Finish(SxsJob job)
        {
            if (job.State == SxsJobState.Passed)
            {
                job.State = SxsJobState.Completed;
            }
            else
            {
                AbortChain(job);
            }
            _jobs.Remove(job);
            Monitor.PulseAll(_lock);
        }

        /// <summary>
        /// Every job chained after this one ends Aborted; waiting ones leave the list at once.
        /// Called under the lock.
        /// </summary>
        private void AbortChain(SxsJob job)
        {
            foreach (var next in _jobs.Where(j => j.RelatedJob == job).ToArray())
            {
                bool waiting = next.State == SxsJobState.Waiting;
                next.State = SxsJobState.Aborted;
                if (waiting) _jobs.Remove(next);
                AbortChain(next);
            }
        }
    }
}
