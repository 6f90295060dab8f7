/*
 * Writes instrumentation and error records as plain text lines appended to two files in the user
 * folder from TelbenoConfiguration. The single-entry InstrumentLog formats each field into one
 * comma-separated key=value line. The collection overload and both InstrumentLogSync overloads all
 * route through that method, so every log entry follows the same path and reaches the same file.
 * InstrumentError writes to a separate file in a similar format. Exceptions raised while
 * formatting or writing are caught and traced through AddInTrace rather than passed to the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Collections.ObjectModel;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Diagnostics.Service
{
    public sealed class FileSystemInstrumentation : IInstrumentationServiceClient
    {
        #region Private Fields

        /// <summary>
        /// The folder path and file name are joined without a separator, so the log lands inside
        /// the folder only when TelbenoUserFolderPath ends with one; the value is read once, when
        /// the instance is created.
        /// </summary>
        private readonly string m_FilePath = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath +
                                             "InstrumentationLog.txt";
        /// <summary>
        /// Error records go to their own file, built the same way, so log lines and error lines are
        /// kept apart.
        /// </summary>
        private readonly string m_ErrorFilePath = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath +
                                                  "FunctionalityErrorData.txt";
        #endregion Private Fields

        #region IInstrumentationService Implementation
        /// <summary>
        /// Log the instrumentation entry.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Details of the exception not needed.")]
        public void InstrumentLog(InstrumentationData logData)
        {
            // A null entry is traced and dropped; this check also covers null items reached
            // through the collection overload.
            if (logData == null)
            {
                AddInTrace.WriteError("FileSystemInstrumentation::InstrumentLog - Instrumentation data is null.");
                return;
            }
            try
            {
                // Values are formatted with the current culture, so Timestamp and other non-string
                // fields render in the user's locale; each record ends with Environment.NewLine,
                // giving one line per entry.
                string contents = string.Format(CultureInfo.CurrentCulture,
                    "Functionality={0}, Category={1}, TimeStamp={2}, UserId={3}, AppType={4}, Version={5}, Details={6}, OfficeVersion={7}, Screen Resolution={8}{9}",
                                                 logData.Functionality, logData.Category,
                                                 logData.Timestamp, logData.UserId, logData.AppType, logData.LmoVersion,
                                                 logData.Details, logData.OfficeVersion, logData.ScreenResolution, Environment.NewLine);
                // AppendAllText creates the file when it is missing and opens and closes it on
                // each call, so no handle is held between entries.
                File.AppendAllText(m_FilePath, contents);
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        /// <summary>
        /// Log the instrumentation entry.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        public void InstrumentLog(Collection<InstrumentationData> logData)
        {
            // A null collection makes the foreach throw, which lands in the catch below and is
            // traced.
            try
            {
                // Each entry is written as the single-entry overload writes it.
                foreach (InstrumentationData entry in logData)
                {
                    InstrumentLog(entry);
                }
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        /// <summary>
        /// Log an error entry
        /// </summary>
        /// <param name="errorData">
        /// Error data to be logged
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Details of the exception not needed.")]
        public void InstrumentError(FunctionalityErrorData errorData)
        {
            if (errorData == null)
            {
                AddInTrace.WriteError
                    ("FileSystemInstrumentation::InstrumentError - FunctionalityErrorData data is null.");
                return;
            }

            try
            {
                // Same scheme as the instrumentation line, with Message and StackTrace in place of
                // Category and Details, and a space before the newline.
                string contents = string.Format(CultureInfo.CurrentCulture,

                    "Functionality={0}, Message={1}, StackTrace={2}, Timestamp={3}, UserId={4}, AppType={5}, LmoVersion={6}, OfficeVersion={7}, Screen Resolution={8} {9}",
                                                errorData.Functionality, errorData.Message,
                                                errorData.StackTrace, errorData.Timestamp, errorData.UserId,
                                                errorData.AppType, errorData.LmoVersion, errorData.OfficeVersion, errorData.ScreenResolution,
                                                Environment.NewLine);
                // Appends to the error file, creating it if it does not exist yet.
                File.AppendAllText(m_ErrorFilePath, contents);
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        /// <summary>
        /// Log the instrumentation entry.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        public void InstrumentLogSync(InstrumentationData logData)
        {
            // Writing to the file already happens on the caller's thread, so this behaves exactly
            // like InstrumentLog.
            try
            {
                InstrumentLog(logData);
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        /// <summary>
        /// Log the instrumentation entry synchronously.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        public void InstrumentLogSync(Collection<InstrumentationData> logData)
        {
            try
            {
                // Delegates to the collection overload, which writes each entry.
                InstrumentLog(logData);
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }
        #endregion IInstrumentationService Implementation
    }
}
