using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace CaltaTo.Model
{
    /// <summary>
    /// Runs work on the UI thread from anywhere: App gives it the application's dispatcher.
    /// </summary>
    public static class DispatcherManager
    {
        private static Dispatcher dispatcher;

        public static void Init(Dispatcher uiDispatcher)
        {
            dispatcher = uiDispatcher;
        }

        private static Dispatcher Current
        {
            get { return dispatcher ?? Dispatcher.CurrentDispatcher; }
        }

        /// <summary>Queues the action on the UI thread and returns at once.</summary>
        public static void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Current.BeginInvoke(action, priority);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (Current.CheckAccess())
            {
                action();
                return;
            }
            Current.Invoke(action, priority);
        }

        /// <summary>
        /// Queues an SDK callback, named after the event it handles, on the UI thread. Callbacks
        /// run in the order they arrive; once the UI thread has shut down they are dropped.
        /// </summary>
        public static void InvokeCallback(string name, Action action)
        {
            if (Current.HasShutdownStarted)
            {
                Debug.WriteLine("DispatcherManager: callback dropped after shutdown: " + name);
                return;
            }
            Current.BeginInvoke(action, DispatcherPriority.Normal);
        }
    }
}
