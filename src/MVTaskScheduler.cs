/*
 * Runs queued tasks one at a time, in queue order, on a single dedicated background thread started
 * by the constructor. QueueTask adds each task to a blocking collection, and the worker loop
 * drains it. Dispose calls CompleteAdding, so the loop ends once the queued tasks have finished,
 * and any later Add throws. Inline execution is allowed only on the worker thread itself, so a
 * task never runs on a caller's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PelteTor.Modules
{
    public class MVTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> tasks;
        private readonly Thread _workerThread;

        public MVTaskScheduler()
        {
            tasks = new BlockingCollection<Task>();
            _workerThread = new Thread(Worker);
            _workerThread.Name = "归还瓶子";
            // As a background thread, the worker does not keep the process alive at exit.
            _workerThread.IsBackground = true;
            _workerThread.Start();
        }

        private void Worker()
        {
            // Blocks while the queue is empty, and returns only after CompleteAdding when no
            // queued tasks remain.
            foreach (var task in tasks.GetConsumingEnumerable())
            {
                TryExecuteTask(task);
            }
        }

        public void Dispose()
        {
            tasks.CompleteAdding();
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks;
        }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == _workerThread && TryExecuteTask(task);
        }
    }
}
