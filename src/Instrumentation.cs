/*
 * Acts as the process-wide gate in front of the instrumentation client. A single instance, created
 * by the static field initializer, reads the EnableInstrumentation and EnableErrorLogging settings
 * once. If instrumentation is on, it then asks InstrumentationServiceClientFactory for a client.
 * Each public method checks the flags and forwards the call to that client, or does nothing when
 * no client was obtained. The flags and client are set only during construction, so configuration
 * changes take effect only in a new process, and exceptions inside the methods are traced and
 * swallowed.
 */
using System;
using System.Collections.ObjectModel;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Diagnostics.Service
{
    /// <summary>
    /// The Instrumentation class is used to perform instrumentation
    /// </summary>
    public sealed class Instrumentation : IInstrumentation
    {
        #region Private Fields
        /// <summary>
        /// Stays null when instrumentation is off, or when the factory returns null for an empty or
        /// unknown client type; every method then skips the call without tracing.
        /// </summary>
        private IInstrumentationServiceClient m_IInstrumentationServiceClient = null;
        private bool m_InstrumentationEnabled = false;
        /// <summary>
        /// Read from configuration only when instrumentation is enabled; otherwise it keeps its
        /// false initializer.
        /// </summary>
        private bool m_IsErrorLoggingEnabled = false;
        /// <summary>
        /// The static readonly initializer runs the private constructor once, and Current hands out
        /// this instance to all callers.
        /// </summary>
        private static readonly Instrumentation current = new Instrumentation();
        #endregion Private Fields

        #region Constructors
        private Instrumentation()
        {
            try
            {
                // Settings must be read first, because RetrieveServiceClient is called only when
                // m_InstrumentationEnabled came out true.
                ReadInstrumentationSettings();

                if (m_InstrumentationEnabled)
                {
                    RetrieveServiceClient();
                }
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets current.
        /// </summary>
        public static Instrumentation Current
        {
            get { return current; }
        }

        #endregion Public Properties

        #region IInstrumentation Members

        /// <summary>
        /// Log the instrumentation entry.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        public void InstrumentLog(InstrumentationData logData)
        {
            try
            {
                // Disabled instrumentation is reported to the trace on every call, not just once.
                if (!m_InstrumentationEnabled)
                {
                    AddInTrace.WriteError("Instrumentation is disabled.");
                    return;
                }
                if (m_IInstrumentationServiceClient != null)
                {
                    m_IInstrumentationServiceClient.InstrumentLog(logData);
                }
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
            try
            {
                if (!m_InstrumentationEnabled)
                {
                    AddInTrace.WriteError("Instrumentation is disabled.");
                    return;
                }
                if (m_IInstrumentationServiceClient != null)
                {
                    // The items are passed inside a new Collection built from the argument; a null
                    // argument makes that constructor throw ArgumentNullException, which is caught
                    // and traced below.
                    m_IInstrumentationServiceClient.InstrumentLog(new Collection<InstrumentationData>(logData));
                }
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }
        
        /// <summary>
        /// Log an instrumentation entry synchronously.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        public void InstrumentLogSync(InstrumentationData logData)
        {
            try
            {
                if (!m_InstrumentationEnabled)
                {
                    AddInTrace.WriteError("Instrumentation is disabled.");
                    return;
                }
                if (m_IInstrumentationServiceClient != null)
                {
                    // Whether this blocks depends on the client: the file client writes in place,
                    // while the service client waits for its posting task.
                    m_IInstrumentationServiceClient.InstrumentLogSync(logData);
                }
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
                if (!m_InstrumentationEnabled)
                {
                    AddInTrace.WriteError("Instrumentation is disabled.");
                    return;
                }
                if (m_IInstrumentationServiceClient != null)
                {
                    m_IInstrumentationServiceClient.InstrumentLogSync(logData);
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
        public void InstrumentError(FunctionalityErrorData errorData)
        {
            try
            {
                if (!m_InstrumentationEnabled)
                {
                    AddInTrace.WriteError("Instrumentation is disabled.");
                    return;
                }

                // Error records need both switches; when EnableErrorLogging is absent or not a
                // boolean, errors are dropped even though normal logging continues.
                if (!m_IsErrorLoggingEnabled)
                {
                    AddInTrace.WriteError("Error logging is disabled.");
                    return;
                }

                if (m_IInstrumentationServiceClient != null)
                {
                    m_IInstrumentationServiceClient.InstrumentError(errorData);
                }
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        #endregion IInstrumentation Members

        #region Private Methods

        private void RetrieveServiceClient()
        {
            try
            {
                if (m_IInstrumentationServiceClient == null)
                {
                    // The guard makes this a one-time fetch; the factory builds a new client on
                    // every access, so caching it here keeps one client, and with it one entry
                    // buffer, per process.
                    m_IInstrumentationServiceClient = InstrumentationServiceClientFactory.ServiceClient;
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }

        private void ReadInstrumentationSettings()
        {
            try
            {
                // bool.TryParse accepts "true" or "false" in any letter case, allowing surrounding
                // white space; anything else, including a missing value, leaves instrumentation
                // off.
                if (!bool.TryParse(TelbenoConfiguration.TelbenoConfigurationInstance.
                                    GetSingleValue("EnableInstrumentation"),
                                    out m_InstrumentationEnabled))
                {
                    m_InstrumentationEnabled = false;
                }

                // Short-circuit evaluation means the error-logging setting is read only when
                // instrumentation is already on.
                if (m_InstrumentationEnabled &&
                    !bool.TryParse(TelbenoConfiguration.TelbenoConfigurationInstance.
                                    GetSingleValue("EnableErrorLogging"),
                                    out m_IsErrorLoggingEnabled))
                {
                    m_IsErrorLoggingEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // A failure here keeps whichever flag was already set; the constructor still goes
                // on to decide on the client from m_InstrumentationEnabled.
                AddInTrace.WriteException(ex);
            }
        }

        #endregion Private Methods
    }
}
