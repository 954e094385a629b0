// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static Dispatcher _dispatcher;

        /// <summary>
        /// Takes the calling thread's dispatcher as the UI thread's.
        /// </summary>
        public static void InitializeWithDispatcher()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action on the UI thread, or inline where no UI dispatcher was given.
        /// </summary>
        public static void OnUIThread(this Action action)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(DispatcherPriority.Send, action);
        }

        /// <summary>
        /// Queues the action for the UI thread without waiting, or runs it inline where no UI dispatcher was given.
        /// </summary>
        public static void BeginOnUIThread(this Action action)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
                action();
            else
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
