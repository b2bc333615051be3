/*
 * Times one loader step and reports it. Tick returns 100, as every task here does once its work is
 * complete. _RegisterStart and _RegisterStop fix the start and stop clock readings, and
 * _BuildReport prints the gap between them.
 */
using System.Text;
using SydaVio.Libs.TaskManager;
using SydaVio.Helpers;
namespace SydaVio.Core.LoaderTasks
{
    public class BaseLoaderTask : BaseTask
    {
        public override int Tick()
        {
            return 100;
        }

        /// <summary>
        /// Zero means the time has not been taken yet, so only the first _RegisterStart or
        /// _RegisterStop call records a time.
        /// </summary>
        long startTime = 0;
        long stopTime = 0;
        
        public void _RegisterStart()
        {
            if(startTime == 0)
            {
                startTime = TimeHelper.FullClockTimeMiliseconds();
            }
        }
        
        public void _RegisterStop()
        {
            if(stopTime == 0)
            {
                stopTime = TimeHelper.FullClockTimeMiliseconds();
            }
        }

        /// <summary>
        /// Divides the clock difference by 1000.0. For example, a start of 12000 and a stop of
        /// 15500 print 3.5.
        /// </summary>
        public virtual void _BuildReport(StringBuilder reportBuilder)
        {
            reportBuilder.AppendLine(ToString() + " time: " + ((stopTime - startTime) / 1000.0));
        }
    }
}
