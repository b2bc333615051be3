/*
 * Runs streaming load and unload tasks in first-in, first-out order, either under a per-frame time
 * budget or all at once. A task leaves the queue only when its Process call returns true, so a
 * task that returns false stays at the head and is called again on the next step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace SydaVio.Zentevel.WorldStream.Loader
{
    public class SpaceLoaderQueue
    {
        private Queue<ISpaceLoaderTask> _taskQueue;

        public SpaceLoaderQueue()
        {
            _taskQueue = new Queue<ISpaceLoaderTask>();
        }

        public void AddTask(ISpaceLoaderTask task)
        {
            _taskQueue.Enqueue(task);
        }

        public bool IsHaveTasks()
        {
            return _taskQueue.Count > 0;
        }

        public void ProcessTasks(int maxMillisecondsPerFrame)
        {
            DateTime start = DateTime.Now;
            int passedMilliseconds = 0;
            // The elapsed time is checked only between tasks, so one call can exceed the budget by
            // the length of the last task it ran.
            while (passedMilliseconds < maxMillisecondsPerFrame && IsHaveTasks())
            {
                ProcessNextTask();
                passedMilliseconds = (int)(DateTime.Now - start).TotalMilliseconds;
            }
        }

        public void ProcessTasksSync()
        {
            while (IsHaveTasks())
            {
                ProcessNextTask();
            }
        }

        private void ProcessNextTask()
        {
            if (IsHaveTasks())
            {
                if (_taskQueue.Peek().Process())
                {
                    _taskQueue.Dequeue();
                }
            }
        }
    }
}
