using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VisuPress.Logging;

namespace Helpers
{
    /// <summary>
    /// This class enables us to access the correct dispatcher, even if we run NOT on the main thread! For example, in our projekt REST API implementation!!!
    /// Btw: we need this for example, to let the user interact with a MessageBox WITHIN(!) a WPF import plugin (because it is executed in our project in a separated task!
    /// Attention: this task does not have a WPF dispatcher instance if we call in from our import options dialog! So we need to simply wrap the calls.
    /// </summary>
    public static class CurrentAppDispatcher
    {
        // NEW (2025-08-29): Only temporary dispatcher instance to realize MessageBox dialogs even if we start projekt import from a Task/Thread which has no standard WPF context!
        private static bool m_bCurrentDispatcherMessageLoopIsStarted = false;
        /// <summary>
        /// Reports whether the private dispatcher thread has been started; it is set before the
        /// thread runs, so true does not yet mean the instance is assigned.
        /// </summary>
        public static bool CurrentDispatcherMessageLoopIsStarted { get { return m_bCurrentDispatcherMessageLoopIsStarted; } }
        /// <summary>
        /// Set from inside the dispatcher thread, so it stays null until that thread has run its
        /// first line; callers use a null-conditional call on it for that reason.
        /// </summary>
        public static Dispatcher CurrentDispatcherInstance { get; private set; }
        /// <summary>
        /// Starts at most one STA thread with its own message loop the first time no application
        /// dispatcher is available, then returns whether that start has happened.
        /// </summary>
        private static async Task<bool> CheckStartMessageLoopOfCurrentDispatcher()
        {
            if (!CurrentDispatcherMessageLoopIsStarted && CurrentDispatcherInstance == null)
            {
                // The flag is raised before the thread starts so that a second caller arriving
                // while the thread spins up does not start another loop.
                m_bCurrentDispatcherMessageLoopIsStarted = true;
                var dispatcherThread = new Thread(() =>
                {
                    // Dispatcher.CurrentDispatcher creates and returns a dispatcher bound to the
                    // calling thread, so it must be read on the new thread, not on the caller.
                    CurrentDispatcherInstance = Dispatcher.CurrentDispatcher;
                    Console.WriteLine("Dispatcher läuft in Thread id " + Thread.CurrentThread.ManagedThreadId.ToString());
                    // Blocks this thread in the message loop until the dispatcher is shut down;
                    // code placed after it does not run while the loop is alive.
                    Dispatcher.Run();
                });
                // WPF windows and message boxes require a single-threaded apartment, and the
                // apartment state must be set before Start.
                dispatcherThread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive, so the loop ends with the
                // application without an explicit shutdown.
                dispatcherThread.IsBackground = true;
                dispatcherThread.Start();
                // The delay only gives the thread time to assign the instance; it is not a
                // handshake, so the loop below waits until the instance is assigned.
                await Task.Delay(10); // Give this short time to create and register the currentdispatcher
            }
            while (CurrentDispatcherMessageLoopIsStarted && CurrentDispatcherInstance == null)
            {
                await Task.Delay(10);
            }
            return CurrentDispatcherMessageLoopIsStarted;
        }

        /// <summary>
        /// This method encapsulates the Dispatcher invocation so that a dispatcher always exists which can invoke WPF related stuff even if we run not in the main thread!!!
        /// Remember! This is necessary especially if we are using FoxtrotProjektImportTest because this is running in a new Task that is detached from the application WPF
        /// </summary>
        public static async Task<TResult> InvokeAsync<TResult>(Func<TResult> callback)
        {
            // ATTENTION: This implementation is necessary so that we can react to user MessageBox output even if we run not in the Foxtrot WPF main thread!!!
            // We cannot simply call the Dispatcher.CurrentDispatcher because in a new thread doesn't exist a Dispatcher and so the Dispatcher can not exist look at reference source
            // // https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Threading/Dispatcher.cs,20b9ed80ecf377eb
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                // Inside a WPF application all callbacks go to the application dispatcher, never
                // to the private one.
                return await Application.Current.Dispatcher.InvokeAsync(callback);
            }else if(Dispatcher.CurrentDispatcher != null){
                // Reading Dispatcher.CurrentDispatcher above creates a dispatcher for the calling
                // thread when none exists, so this branch is taken whenever no application is
                // present.
                await CheckStartMessageLoopOfCurrentDispatcher();
                // If the instance is still null, the awaited expression is a null task.
                return await CurrentDispatcherInstance?.InvokeAsync(callback);
            }
            // Returns default(TResult) when no dispatcher path was taken, which callers cannot
            // tell apart from a callback result that is the default.
            return default;
        }

        /// <summary>
        /// This method encapsulates the Dispatcher invocation so that a dispatcher always exists which can invoke WPF related stuff even if we run not in the main thread!!!
        /// Remember! This is necessary especially if we are using FoxtrotProjektImportTest because this is running in a new Task that is detached from the application WPF
        /// </summary>
        public static async Task<TResult> InvokeAsync<TResult>(Func<TResult> callback, DispatcherPriority priority)
        {
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                // Same routing as the overload without priority; the priority is passed through to
                // whichever dispatcher is chosen.
                return await Application.Current.Dispatcher.InvokeAsync(callback, priority);
            }else if(Dispatcher.CurrentDispatcher != null){
                await CheckStartMessageLoopOfCurrentDispatcher();
                return await CurrentDispatcherInstance?.InvokeAsync(callback, priority);
            }
            return default;
        }

        /// <summary>
        /// This method encapsulates the Dispatcher invocation so that a dispatcher always exists which can invoke WPF related stuff even if we run not in the main thread!!!
        /// Remember! This is necessary especially if we are using FoxtrotProjektImportTest because this is running in a new Task that is detached from the application WPF
        /// </summary>
        public static async Task<TResult> InvokeAsync<TResult>(Func<TResult> callback, DispatcherPriority priority, CancellationToken cancellationToken)
        {
            // ATTENTION: This implementation is necessary so that we can react to user MessageBox output even if we run not in the Foxtrot WPF main thread!!!
            // We cannot simply call the Dispatcher.CurrentDispatcher because in a new thread doesn't exist a Dispatcher and so the Dispatcher can not exist look at reference source
            // // https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Threading/Dispatcher.cs,20b9ed80ecf377eb
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                // The token only cancels the operation while it is queued; once the callback runs
                // it is not interrupted.
                return await Application.Current.Dispatcher.InvokeAsync(callback, priority, cancellationToken);
            }else if(Dispatcher.CurrentDispatcher != null){
                await CheckStartMessageLoopOfCurrentDispatcher();
                return await CurrentDispatcherInstance?.InvokeAsync(callback, priority, cancellationToken);
            }
            return default;
        }
        // ---------------------------------
        public static async Task<bool> InvokeAsync(Action callback)
        {
            // ATTENTION: This implementation is necessary so that we can react to user MessageBox output even if we run not in the Foxtrot WPF main thread!!!
            // We cannot simply call the Dispatcher.CurrentDispatcher because in a new thread doesn't exist a Dispatcher and so the Dispatcher can not exist look at reference source
            // // https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Threading/Dispatcher.cs,20b9ed80ecf377eb
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                await Application.Current.Dispatcher.InvokeAsync(callback);
                // True means the callback was dispatched and awaited, not that it did anything in
                // particular.
                return true;
            }else if(Dispatcher.CurrentDispatcher != null){
                await CheckStartMessageLoopOfCurrentDispatcher();
                await CurrentDispatcherInstance?.InvokeAsync(callback);
                return true;
            }
            // False only when neither dispatcher path applied.
            return false;
        }

        /// <summary>
        /// This method encapsulates the Dispatcher invocation so that a dispatcher always exists which can invoke WPF related stuff even if we run not in the main thread!!!
        /// Remember! This is necessary especially if we are using FoxtrotProjektImportTest because this is running in a new Task that is detached from the application WPF
        /// </summary>
        public static async Task<bool> InvokeAsync(Action callback, DispatcherPriority priority)
        {
            // ATTENTION: This implementation is necessary so that we can react to user MessageBox output even if we run not in the Foxtrot WPF main thread!!!
            // We cannot simply call the Dispatcher.CurrentDispatcher because in a new thread doesn't exist a Dispatcher and so the Dispatcher can not exist look at reference source
            // // https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Threading/Dispatcher.cs,20b9ed80ecf377eb
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                await Application.Current.Dispatcher.InvokeAsync(callback, priority);
                return true;
            }else if(Dispatcher.CurrentDispatcher != null){
                await CheckStartMessageLoopOfCurrentDispatcher();
                await CurrentDispatcherInstance?.InvokeAsync(callback, priority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method encapsulates the Dispatcher invocation so that a dispatcher always exists which can invoke WPF related stuff even if we run not in the main thread!!!
        /// Remember! This is necessary especially if we are using FoxtrotProjektImportTest because this is running in a new Task that is detached from the application WPF
        /// </summary>
        public static async Task<bool> InvokeAsync(Action callback, DispatcherPriority priority, CancellationToken cancellationToken)
        {
            // ATTENTION: This implementation is necessary so that we can react to user MessageBox output even if we run not in the Foxtrot WPF main thread!!!
            // We cannot simply call the Dispatcher.CurrentDispatcher because in a new thread doesn't exist a Dispatcher and so the Dispatcher can not exist look at reference source
            // // https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Threading/Dispatcher.cs,20b9ed80ecf377eb
            if((Application.Current != null) && (Application.Current.Dispatcher != null)){
                await Application.Current.Dispatcher.InvokeAsync(callback, priority, cancellationToken);
                return true;
            }else if(Dispatcher.CurrentDispatcher != null){
                await CheckStartMessageLoopOfCurrentDispatcher();
                await CurrentDispatcherInstance?.InvokeAsync(callback, priority, cancellationToken);
                return true;
            }
            return false;
        }
    }
}
