using System.Text;
using SydaVio.Core;
using UnityEngine;
using System.Collections.Generic;
using SydaVio.Libs.TaskManager;

namespace SydaVio.Core.LoaderTasks
{
    //\ingroup Loaders
    //! Класс BaseGroupTask - загрузчика игровых ресурсов.
    /*!
        объединяет в себе загрузку сразу нескольких игровых ресурсов.
    */
    public class BaseGroupTask : BaseLoaderTask
    {
        private List<BaseLoaderTask> m_SubTasks = new List<BaseLoaderTask>();
        /// <summary>
        /// Total number of subtasks ever added; it never shrinks as subtasks finish, so the
        /// completed count is m_MaxTasks minus the remaining list size.
        /// </summary>
        private int m_MaxTasks;
        private StringBuilder m_Report;

        //! Базовый конструктор.
        public BaseGroupTask()
        {
            this.m_Report = new StringBuilder();
        }

        //! Добавляет в список задачу для загрузки.
        /*!
            \param task Задача для загрузки.
        */
        public void AddSubTask(BaseLoaderTask task)
        {
            this.m_SubTasks.Add(task);
            this.m_MaxTasks = this.m_SubTasks.Count;
        }

        //! Выполняет текущую подзадачу.
        public override int Tick()
        {
            // Only the head subtask runs, one tick at a time, in the order the subtasks were
            // added.
            if (m_SubTasks.Count > 0) // Если не все подзадачи закончились то:
            {
                // This is called on every tick the head subtask runs, not only on its first.
                m_SubTasks[0]._RegisterStart(); // Регистрируем запуск задачи.
                int runned_progress = m_SubTasks[0].Tick(); // Выполняем задачу.
                int progress = this.GetProgress(runned_progress); // Просчитываем общий прогресс по всем подзадачам на данный момент.

                // A subtask counts as finished only when it returns exactly 100; it is then
                // reported and dropped so the next tick starts the following one.
                if (runned_progress == 100) // Если выполнили задачу то:
                {
                    m_SubTasks[0]._RegisterStop(); // Регистрируем это действо.
                    m_SubTasks[0]._BuildReport(m_Report); // Записываем отчет.
                    m_SubTasks.RemoveAt(0); // Удаляем эту задачу.
                }

                // Capped at 99 so the group never reports completion while subtasks remain; 100
                // comes only on the tick after the list empties.
                return Mathf.Clamp(progress, 0, 99); // Возвращаем прогресс и корректируем его так, что в пределах 0 до 99.
            }

            return 100; // Если все таски выполнены то возвращаем положительный результат.
        }

        public override void _BuildReport(StringBuilder reportBuilder)
        {
            base._BuildReport(reportBuilder);
            reportBuilder.AppendLine("<SUBTASKS>");
            reportBuilder.AppendLine(m_Report.ToString());
            reportBuilder.AppendLine("</SUBTASKS>");
        }

        //! Метод выводит количественный прогресс по всем подзадачам.
        /*!
            \param currentTaskProgress Прогресс задачи в процентном отношении.
        */
        public int GetProgress(int currentTaskProgress)
        {
            // Tick calls this only with a non-empty list, so m_MaxTasks is at least 1. Example: 3
            // subtasks, 1 done, current at 50 gives floor(99/3)=33, then 33*1 +
            // floor(33*50/99)=33+16=49.
            int delimProgress = Mathf.FloorToInt(99.0f / m_MaxTasks);
            float currentTask = delimProgress * (currentTaskProgress / 99.0f);
            return delimProgress * (m_MaxTasks - m_SubTasks.Count) + Mathf.FloorToInt(currentTask);
	    }
    }
}
