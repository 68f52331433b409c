/*
 * Runs work on the UI thread from any thread. The Check* forms run at once when already on the
 * UI thread; the others always go through the dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace BelreRen.Helpers
{
    public static class DispatcherHelper
    {
        private static Dispatcher UiDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        /// <summary>Runs action on the UI thread and waits for it.</summary>
        public static void InvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal) => UiDispatcher.Invoke(action, priority);

        /// <summary>Runs action now on the UI thread, or waits for the UI thread to run it.</summary>
        public static void CheckInvokeOnUI(Action action)
        {
            if (UiDispatcher.CheckAccess()) action();
            else UiDispatcher.Invoke(action);
        }

        /// <summary>Runs action now on the UI thread, or queues it there without waiting.</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UiDispatcher.CheckAccess()) action();
            else UiDispatcher.BeginInvoke(action);
        }

        /// <summary>Queues action on the UI thread; the task ends when it has run.</summary>
        public static Task RunAsyncOnUI(Action action) => UiDispatcher.InvokeAsync(action).Task;

        /// <summary>Same as RunAsyncOnUI.</summary>
        public static Task InvokeAsyncOnUI(Action action) => RunAsyncOnUI(action);

        /// <summary>Runs the asynchronous work on the UI thread; the task ends when it has finished.</summary>
        public static Task InvokeSynchronouslyOnUI(Func<Task> action, DispatcherPriority priority = DispatcherPriority.Normal, CancellationToken token = default) =>
            UiDispatcher.InvokeAsync(action, priority, token).Task.Unwrap();
    }
}
