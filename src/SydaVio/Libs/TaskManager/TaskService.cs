using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace SydaVio.Libs.TaskManager
{
    // Runs green tasks one after another: each Update ticks the current task for up to timeBudget milliseconds.
    public class TaskService
    {
        private readonly Queue<IGreenTask> m_Tasks = new Queue<IGreenTask>();
        /// <summary>
        /// The budget is in milliseconds and is compared with whole elapsed milliseconds. Even with
        /// a budget of 0, one tick always runs, because the loop is a do-while.
        /// </summary>
        private readonly int m_TimeBudget;
        private readonly StringBuilder m_Report = new StringBuilder();
        private double m_CurrentTime;
        private int m_CurrentTicks;
        private double m_TotalTime;

        public TaskService(int timeBudget)
        {
            m_TimeBudget = timeBudget;
        }

        public void AddTask(IGreenTask task)
        {
            m_Tasks.Enqueue(task);
        }

        public int GetCount()
        {
            return m_Tasks.Count;
        }

        public bool IsHaveTasks()
        {
            return m_Tasks.Count > 0;
        }

        public IGreenTask GetCurrentTask()
        {
            return m_Tasks.Count > 0 ? m_Tasks.Peek() : null;
        }

        // Ticks the current task until it is done, the frame's time budget is spent, or a tick makes no progress
        // (the task waits for something outside it: a fade, a callback); a finished task leaves the queue and the
        // next one starts on the next Update. Returns the current task's progress.
        public int Update()
        {
            if (m_Tasks.Count == 0)
            {
                // An empty queue reports 100, so callers read it as all done.
                return 100;
            }

            IGreenTask task = m_Tasks.Peek();
            Stopwatch watch = Stopwatch.StartNew();
            // Starting at -1 makes the first tick always count as progress, since a clamped result
            // is at least 0.
            int progress = -1, last;
            do
            {
                // The loop stops on a repeat. For example, ticks returning 10, 20, 20 stop after
                // the third tick at 20.
                last = progress;
                // A tick above 100 counts as done, and a negative one counts as 0.
                progress = System.Math.Clamp(task.Tick(), 0, 100);
                m_CurrentTicks++;
            }
            while (progress < 100 && progress > last && watch.ElapsedMilliseconds < m_TimeBudget);

            // Time is summed over all Updates until the task finishes, so the report shows its
            // whole cost.
            m_CurrentTime += watch.Elapsed.TotalMilliseconds;
            if (progress == 100)
            {
                m_Tasks.Dequeue();
                m_TotalTime += m_CurrentTime;
                // Milliseconds are shown as seconds: 2500 ms prints "2.500".
                m_Report.AppendLine(task.GetType().Name + " time: " + (m_CurrentTime / 1000.0).ToString("0.000") + " ticks: " + m_CurrentTicks);
                m_CurrentTime = 0;
                m_CurrentTicks = 0;
            }
            return progress;
        }

        public void DebugReport()
        {
            UnityEngine.Debug.Log("Tasks done, total time: " + (m_TotalTime / 1000.0).ToString("0.000") + "\n" + m_Report);
        }
    }
}
