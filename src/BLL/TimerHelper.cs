using System;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    public static class TimerHelper
    {
        /// <summary>
        /// Runs action once, seconds from now, on a pool thread (not the UI thread).
        /// </summary>
        public static void SetTimeOut(double seconds, Action action)
        {
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(t => action());
        }
    }
}
