using System;
using System.Diagnostics;

namespace Telbeno.Lmo.Logger
{
    /// <summary>
    /// Writes the add-in's failures to System.Diagnostics.Trace as errors, so any trace listener
    /// the caller adds shows them.
    /// </summary>
    public static class AddInTrace
    {
        #region Public Methods

        /// <summary>
        /// Traces an error message.
        /// </summary>
        /// <param name="message">
        /// The message to trace.
        /// </param>
        public static void WriteError(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// Traces an exception with its stack trace.
        /// </summary>
        /// <param name="exception">
        /// The exception to trace.
        /// </param>
        public static void WriteException(Exception exception)
        {
            Trace.TraceError(Convert.ToString(exception));
        }

        #endregion Public Methods
    }
}
