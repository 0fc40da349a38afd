using System;
using System.Threading.Tasks;
using Rhino;

namespace RhinoAiMCP
{
    /// <summary>
    /// Runs a tool body on Rhino's UI thread (the thread RhinoCommon document
    /// objects require) and hands the result back as a task.
    /// </summary>
    internal static class RhinoThread
    {
        /// <summary>
        /// Run <paramref name="action"/> on the Rhino UI thread and return a task
        /// that resolves with its result (or faults with its exception).
        /// </summary>
        public static Task<T> Run<T>(Func<T> action)
        {
            // The task completes only after the UI thread has run the delegate, and callers
            // awaiting it never run the body themselves.
            var tcs = new TaskCompletionSource<T>();
            RhinoApp.InvokeOnUiThread(new Action(() =>
            {
                try
                {
                    tcs.SetResult(action());
                }
                catch (Exception ex)
                {
                    // Exceptions are stored in the task instead of escaping on the UI thread, so
                    // the awaiting caller sees them.
                    tcs.SetException(ex);
                }
            }));
            return tcs.Task;
        }
    }
}
