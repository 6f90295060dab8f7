/*
 * Sends instrumentation and error records to a remote HTTP service as XML, and picks between that
 * sender and the file writer from configuration. The service client reads its endpoint URIs and a
 * batch size when constructed. Single log entries are buffered under a lock and flushed as one
 * batch when the buffer reaches the limit or a "shutdown" entry arrives. Log posts, whether
 * batched or synchronous, go through PostDataToServer to GetResponse, which writes the body and
 * reads the response on the same task; error posts go through BeginGetRequestStream and
 * RequestStreamCallback. InstrumentationServiceRequestData carries the record, its kind and the
 * web request between these steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Logger;
using LN.LMO.Shared.Contracts.Data;

namespace Telbeno.Lmo.Diagnostics.Service
{
    /// <summary>
    /// Picks the client implementation from the InstrumentationServiceClientType setting, matched
    /// case-insensitively after ToUpperInvariant. It returns null when the setting is empty or
    /// unrecognised.
    /// </summary>
    public static class InstrumentationServiceClientFactory
    {
        /// <summary>
        /// Gets ServiceClient.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Exception not needed to be exposed to the caller")]
        public static IInstrumentationServiceClient ServiceClient
        {
            get
            {
                try
                {
                    // Each access re-reads the setting and builds a new client, so callers that
                    // need one shared client must keep the instance themselves.
                    string serviceClientType = TelbenoConfiguration.TelbenoConfigurationInstance.
                            GetSingleValue("InstrumentationServiceClientType");
                    if (string.IsNullOrEmpty(serviceClientType))
                    {
                        AddInTrace.WriteError("Instrumentation service client type not configured.");
                        return null;
                    }
                    IInstrumentationServiceClient serviceClient = null;
                    switch (serviceClientType.ToUpperInvariant())
                    {
                        case "FILESYSTEM":
                            serviceClient = new FileSystemInstrumentation();
                            break;
                        case "LMOINSTRUMENTATIONSERVICE":
                            serviceClient = new InstrumentationServiceClient();
                            break;
                        default:
                            // An unrecognised type is traced with the same message as a missing
                            // one.
                            AddInTrace.WriteError
                                ("Instrumentation service client type not configured.");
                            break;
                    }
                    // Null here means the type was unknown; Instrumentation treats a null client
                    // as "send nothing".
                    return serviceClient;
                }
                catch (Exception exception)
                {
                    AddInTrace.WriteException(exception);
                    return null;
                }
            }
        }
    }

    internal sealed class InstrumentationServiceClient : IInstrumentationServiceClient
    {
        #region Private Fields
        /// <summary>
        /// Endpoint for one log entry sent on its own by InstrumentLogSync; it stays null when its
        /// setting is missing or an earlier URI failed to parse.
        /// </summary>
        private Uri m_InstrumentLogUri;
        /// <summary>
        /// Endpoint for batches of log entries, used by the buffered flush and the collection
        /// overloads.
        /// </summary>
        private Uri m_InstrumentLogsUri;
        /// <summary>
        /// Endpoint for error records, which take the asynchronous path.
        /// </summary>
        private Uri m_InstrumentErrorUri;
        /// <summary>
        /// Batch size read from LogEntriesLimit. It stays 0 when LMOLAServiceUrl is empty, so each
        /// buffered entry is flushed at once, and a shutdown entry overwrites it.
        /// </summary>
        private int logEntryLimit;
        /// <summary>
        /// Buffer of pending single entries; after each flush it is replaced rather than cleared,
        /// so the batch already handed off is left untouched.
        /// </summary>
        private Collection<InstrumentationData> logEntryList;
        private readonly object m_LogEntryLock = new object();
        #endregion Private Fields

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InstrumentationServiceClient()
        {
            try
            {
                // A throw from ReadServiceUri, such as int.Parse on a missing or non-numeric
                // LogEntriesLimit, is traced here; URIs not yet built stay null, and later posts
                // to them are traced and skipped.
                ReadServiceUri();
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        #region Implementation of IInstrumentationServiceClient

        /// <summary>
        /// Log the instrumentation entry.
        /// </summary>
        /// <param name="logData">
        /// Instrumentation data to be logged.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "requestData")]
        public void InstrumentLog(InstrumentationData logData)
        {
            try
            {
                // Each call queues its own task; the lock lets one task at a time touch the buffer
                // and the limit.
                Task.Factory.StartNew(() => 
                    {
                        // The lock covers the whole try block, so the null check, buffering and
                        // flush happen as one step per task.
                        lock (m_LogEntryLock)
                        try
                        {
                            // Checked inside the task, so a null entry is traced on the pool
                            // thread and never buffered.
                            if (logData == null)
                            {
                                AddInTrace.WriteError(
                                    "InstrumentationServiceClient:: InstrumentLog - Log data is null.");
                                return;
                            }
                            // Equals is an exact, case-sensitive match. A "shutdown" entry is not
                            // buffered; it sets the limit to the current count, so the check below
                            // flushes whatever is pending, and the limit keeps that value
                            // afterwards. Example: with 3 entries buffered and a limit of 10,
                            // shutdown sets the limit to 3 and those 3 go out as one batch; with
                            // nothing buffered, an empty batch is sent.
                            if (logData.Functionality!=null && logData.Functionality.Equals("shutdown"))
                            {
                                logEntryLimit = logEntryList.Count;
                            }
                            else
                            {
                                logEntryList.Add(logData);
                            }
                            // Example: with a limit of 5, the fifth entry triggers the flush. The
                            // flush only queues another task, so the lock is not held while the
                            // batch is sent.
                            if (logEntryList.Count >= logEntryLimit)
                            {
                                InstrumentLog(logEntryList);
                                // A fresh buffer is needed because the queued send still refers to
                                // the old collection.
                                logEntryList = new Collection<InstrumentationData>();
                            }
                        }
                        catch (Exception exception)
                        {
                            AddInTrace.WriteException(exception);
                        }
                    });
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
                // Runs on a pool task, and this method returns as soon as the task is queued;
                // exceptions inside the task do not reach the outer catch.
                Task.Factory.StartNew(() =>
                    {
                        if (logData == null)
                        {
                            AddInTrace.WriteError(
                                "InstrumentationServiceClient:: InstrumentLog - Log data is null.");
                            return;
                        }

                        var requestData = new InstrumentationServiceRequestData();

                        requestData.InstrumentationType = InstrumentationType.Log;
                        // IsSingleEntry false makes PostDataToServer pick m_InstrumentLogsUri.
                        requestData.IsSingleEntry = false;
                        requestData.InstrumentationData = logData;
                        // Sent synchronously inside the task through GetResponse, so the batch is
                        // serialized as a list of LogEntryData.
                        PostDataToServer(requestData, true);

                    });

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
                Task.Factory.StartNew(() =>
                    {

                        if (errorData == null)
                        {
                            AddInTrace.WriteError(
                                "InstrumentationServiceClient:: InstrumentError - Error data is null.");
                            return;
                        }

                        var requestData = new InstrumentationServiceRequestData();

                        requestData.InstrumentationType = InstrumentationType.ErrorLog;
                        requestData.IsSingleEntry = true; // individual error log
                        requestData.InstrumentationData = errorData;
                        // The false flag sends errors down the asynchronous branch, where
                        // RequestStreamCallback serializes the record as LogErrorData and writes
                        // it.
                        PostDataToServer(requestData, false);

                    });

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
            try
            {
                // Bypasses the buffer: the entry is posted alone to m_InstrumentLogUri.
                var task = Task.Factory.StartNew(() =>
                {

                    if (logData == null)
                    {
                        AddInTrace.WriteError(
                            "InstrumentationServiceClient:: InstrumentLogSync - Log data is null.");
                        return;
                    }

                    var requestData = new InstrumentationServiceRequestData();

                    requestData.InstrumentationType = InstrumentationType.Log;
                    requestData.IsSingleEntry = true;
                    requestData.InstrumentationData = logData;
                    PostDataToServer(requestData, true);

                });
                // Holds the caller until the task completes; a null entry or a failed post still
                // lets the wait end normally, since both are handled inside the task.
                CommonFunctions.WaitWithPumping(task);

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
        public void InstrumentLogSync(Collection<InstrumentationData> logData)
        {
            try
            {
                var task = Task.Factory.StartNew(() =>
                {

                    if (logData == null)
                    {
                        AddInTrace.WriteError(
                            "InstrumentationServiceClient:: InstrumentLogSync - Log data is null.");
                        return;
                    }

                    var requestData = new InstrumentationServiceRequestData();

                    requestData.InstrumentationType = InstrumentationType.Log;
                    requestData.IsSingleEntry = false;
                    requestData.InstrumentationData = logData;
                    PostDataToServer(requestData, true);

                });
                // Same wait as the single-entry overload, but the collection goes to
                // m_InstrumentLogsUri as one list.
                CommonFunctions.WaitWithPumping(task);

            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        #endregion Implementation of IInstrumentationServiceClient

        #region PrivateMethods

        /// <summary>
        /// Installed process-wide by PostDataToServer; it accepts a server certificate only when
        /// the SSL policy check reported no errors, so any name mismatch or chain problem rejects
        /// it.
        /// </summary>
        private static bool CustomCertificateValidation(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate cert,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            SslPolicyErrors error)
        {
            try
            {
                return error == SslPolicyErrors.None;
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
                return false;
            }
        }
        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Exception not needed to be exposed to caller.")]
        private static void RequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // AsyncState is the request data that PostDataToServer passed to
                // BeginGetRequestStream.
                var requestData =
                    (InstrumentationServiceRequestData)asynchronousResult.AsyncState;

                if (requestData == null)
                {
                    AddInTrace.WriteError(
                        "InstrumentationServiceClient::RequestStreamCallback - Request data is null.");
                    return;
                }
                string requestBody;

                // Error records are copied into the LogErrorData contract, and only the fields
                // assigned below are sent.
                if (requestData.InstrumentationType == InstrumentationType.ErrorLog)
                {
                    var errorData = (FunctionalityErrorData)
                                    requestData.InstrumentationData;

                    LogErrorData errorLogData = new LogErrorData();
                    errorLogData.Functionality = errorData.Functionality;
                    errorLogData.Message = errorData.Message;
                    errorLogData.UserId = errorData.UserId;
                    errorLogData.Timestamp = errorData.Timestamp;
                    errorLogData.AppType = errorData.AppType;
                    errorLogData.LmolaVersion = errorData.LmoVersion;
                    errorLogData.StackTrace = errorData.StackTrace;
                    errorLogData.LnGuid = errorData.LNGUID;

                    requestBody = CommonFunctions.XmlSerialize(typeof(LogErrorData),
                                                          errorLogData);
                }
                else
                {
                    InstrumentationData instData;
                    // Log data can be a single entry or a collection; for a collection only the
                    // first item is sent, and an empty one throws on the index, which is traced.
                    if (requestData.InstrumentationData is InstrumentationData)
                    {
                        instData = (InstrumentationData)
                                          requestData.InstrumentationData;
                    }
                    else
                    {
                        instData = ((Collection<InstrumentationData>)requestData.InstrumentationData)[0];
                    }

                    LogEntryData logdata = new LogEntryData
                    {
                        Functionality = instData.Functionality,
                        Category = instData.Category,
                        UserId = instData.UserId,
                        Timestamp = instData.Timestamp,
                        AppType = instData.AppType,
                        LmolaVersion = instData.LmoVersion,
                        Details = instData.Details,
                        LnGuid = instData.LNGUID,
                        HostName = instData.HostName,
                        Resource = instData.Resource,
                        Ip = instData.Ip,
                        OS = instData.OS,
                        ScreenResolution = instData.ScreenResolution,
                        WebId = instData.WebId,
                        Citation = instData.Citation,
                        ContentType = instData.ContentType,
                        DocIdPage = instData.DocIdPage,
                        HomeCSI = instData.HomeCSI,
                        OfficeVersion = instData.OfficeVersion,
                        BeginTimeStamp = instData.BeginTimeStamp,
                        EndTimeStamp = instData.EndTimeStamp,
                    };
                    // ClientUsed is fixed here, whereas ConvertToLogEntryData on the synchronous
                    // path copies it from the entry.
                    logdata.ClientUsed = "VSTO Client";
                    // XmlSerialize produces the body text, which is UTF-8 encoded below.
                    requestBody = CommonFunctions.XmlSerialize(typeof(LogEntryData), logdata);
                }

                var byteArray =
                    Encoding.UTF8.GetBytes(requestBody);
                // GetLeftPart(Authority) keeps only scheme, host and port, so cookies are shared
                // by all endpoints of the same service.
                Uri callURI = new Uri(requestData.Request.Address.GetLeftPart(UriPartial.Authority));
                var cookieContainer = CookieHelper.GetUriCookieContainer(callURI);
                requestData.Request.CookieContainer = cookieContainer;
                // EndGetRequestStream must receive the IAsyncResult from BeginGetRequestStream;
                // the body is written and the stream closed before any response is requested.
                using (Stream dataStream = requestData.Request.EndGetRequestStream(asynchronousResult))
                    dataStream.Write(byteArray, 0, byteArray.Length);
                using (requestData.Request.GetResponse()) { }

                // Cookies in the response are stored for that authority so later requests send
                // them back.
                using (HttpWebResponse response = (HttpWebResponse)requestData.Request.GetResponse())
                    CookieHelper.SetCookies(callURI, response.Cookies);
            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        /// <summary>
        /// Serializes the payload to JSON bytes, choosing the serializer type from
        /// InstrumentationType and IsSingleEntry; a kind matching neither case produces an empty
        /// array.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reviewed")]
        private static byte[] PreparePostData(
            InstrumentationServiceRequestData requestData)
        {
            // Declared outside the try so the finally block can close it.
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                var jsonSerializer =
                    new DataContractJsonSerializer(typeof(InstrumentationData));
                switch (requestData.InstrumentationType)
                {
                    case InstrumentationType.Log:
                        if (requestData.IsSingleEntry)
                        {
                            jsonSerializer =
                                new DataContractJsonSerializer(typeof(InstrumentationData));
                            jsonSerializer.WriteObject(memoryStream,
                                                       (InstrumentationData)
                                                       requestData.InstrumentationData);
                        }
                        else
                        {
                            jsonSerializer =
                                new DataContractJsonSerializer(typeof(Collection<InstrumentationData>));
                            jsonSerializer.WriteObject(memoryStream,
                                                       (Collection<InstrumentationData>)
                                                       requestData.InstrumentationData);
                        }
                        break;
                    case InstrumentationType.ErrorLog:
                        jsonSerializer =
                            new DataContractJsonSerializer(typeof(FunctionalityErrorData));
                        jsonSerializer.WriteObject(memoryStream,
                                                   (FunctionalityErrorData)
                                                   requestData.InstrumentationData);
                        break;
                }
                // ToArray copies the written bytes out before finally closes the stream.
                return memoryStream.ToArray();
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
        }

        /// <summary>
        /// Get the service Uri from the configuration file.
        /// </summary>
        private void ReadServiceUri()
        {
            // Each endpoint is the plain concatenation of this base, InstrumentationServiceUri and
            // the endpoint's own setting, with no separator inserted, so every part must carry its
            // own slashes and the joined text must form an absolute URI.
            string serviceBaseUri =
                TelbenoConfiguration.TelbenoConfigurationInstance.
                GetSingleValue("LMOLAServiceUrl");
            // The buffer is created before any parsing, so InstrumentLog has a list to add to even
            // when the service URL is missing.
            logEntryList = new Collection<InstrumentationData>();
            if (!string.IsNullOrWhiteSpace(serviceBaseUri))
            {
                // int.Parse throws on a missing or non-numeric value; that exception escapes this
                // method and is traced by the constructor, leaving every URI null.
                logEntryLimit = int.Parse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LogEntriesLimit"));
                string serviceUri = serviceBaseUri +
                  TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("InstrumentationServiceUri");
                if (!string.IsNullOrWhiteSpace(serviceUri))
                {
                    try
                    {
                        string instrumentLogUri =
                            TelbenoConfiguration.TelbenoConfigurationInstance.
                            GetSingleValue("InstrumentLogUri");
                        if (!string.IsNullOrWhiteSpace(instrumentLogUri))
                        {
                            m_InstrumentLogUri = new Uri(serviceUri + instrumentLogUri);
                        }

                        string instrumentLogsUri =
                            TelbenoConfiguration.TelbenoConfigurationInstance.
                            GetSingleValue("InstrumentLogsUri");
                        if (!string.IsNullOrWhiteSpace(instrumentLogsUri))
                        {
                            m_InstrumentLogsUri = new Uri(serviceUri + instrumentLogsUri);
                        }
                        string instrumentErrorUri =
                            TelbenoConfiguration.TelbenoConfigurationInstance.
                            GetSingleValue("InstrumentErrorUri");
                        if (!string.IsNullOrWhiteSpace(instrumentErrorUri))
                        {
                            m_InstrumentErrorUri = new Uri(serviceUri + instrumentErrorUri);
                        }
                    }
                    catch (ArgumentNullException exception)
                    {
                        // A failed URI stops the remaining ones from being built; those already
                        // built are kept.
                        AddInTrace.WriteException(exception);
                    }
                    catch (UriFormatException exception)
                    {
                        AddInTrace.WriteException(exception);
                    }
                }
            }
        }
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
                        Justification = "Exception not needed to be exposed to caller.")]
        private void PostDataToServer(InstrumentationServiceRequestData requestData, bool isSynchronous)
        {
            try
            {
                HttpWebRequest request = null;
                Uri serviceUri = null;
                if (requestData == null)
                {
                    AddInTrace.WriteError(
                        "InstrumentationServiceClient::PostDataToServer - Request data is unavailable.");
                    return;
                }
                // Selects the endpoint: single log entries, log batches and errors each have their
                // own URI.
                switch (requestData.InstrumentationType)
                {
                    case InstrumentationType.Log:
                        if (requestData.IsSingleEntry)
                        {
                            serviceUri = m_InstrumentLogUri;
                        }
                        else
                        {
                            serviceUri = m_InstrumentLogsUri;
                        }
                        break;
                    case InstrumentationType.ErrorLog:
                        serviceUri = m_InstrumentErrorUri;
                        break;
                }

                // An endpoint left null by ReadServiceUri ends the post here with a trace.
                if (serviceUri == null)
                {
                    AddInTrace.WriteError(
                        "InstrumentationServiceClient::PostDataToServer - Instrumentation service Uri is unavailable.");
                    return;
                }

                try
                {
                    // The |= adds TLS 1.2 to the enabled protocols without turning off the others;
                    // this setting and the callback below apply to the whole process.
                    System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    request = (HttpWebRequest)WebRequest.Create(serviceUri);

                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CustomCertificateValidation);
                    // The request is stored in requestData so GetResponse or RequestStreamCallback
                    // can reach it.
                    requestData.Request = request;
                    requestData.Request.Method = "POST";
                    request.AutomaticDecompression
                    = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    requestData.Request.ContentType = "application/xml";

                    // Synchronous posts write and read on this thread through GetResponse;
                    // otherwise BeginGetRequestStream returns at once and RequestStreamCallback
                    // finishes the send.
                    if (isSynchronous)
                    {
                        GetResponse(requestData);
                    }
                    else
                    {
                        request.BeginGetRequestStream(
                            RequestStreamCallback, requestData);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions rethrown by GetResponse land here and are traced.
                    AddInTrace.WriteException(exception);
                }

            }
            catch (Exception exception)
            {
                AddInTrace.WriteException(exception);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "iData")]
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "e")]
        private static void GetResponse(InstrumentationServiceRequestData requestData)
        {
            if (requestData == null ||
                requestData.Request == null)
            {
                AddInTrace.WriteError(
                    "InstrumentationServiceClient::GetResponse - Instrumentation request data is unavailable.");
                return;
            }

            // A local list, separate from the buffer field with the same name.
            var logEntryList = new System.Collections.Generic.List<LN.LMO.Shared.Contracts.Data.LogEntryData>();

            // A single entry and a collection are both sent as a list, so every synchronous post
            // has the same XML shape; any other payload type yields an empty list.
            if (requestData.InstrumentationData is InstrumentationData)
            {
                var instrumentationData = (InstrumentationData)requestData.InstrumentationData;
                logEntryList.Add(ConvertToLogEntryData(instrumentationData));
            }
            else if (requestData.InstrumentationData is Collection<InstrumentationData>)
            {
                foreach (InstrumentationData instrumentationData in
                    (Collection<InstrumentationData>)requestData.InstrumentationData)
                {
                    logEntryList.Add(ConvertToLogEntryData(instrumentationData));
                }
            }
            try
            {
                // Cookies for the service authority must be attached before GetRequestStream is
                // called, since the request headers are fixed once the body stream is opened.
                Uri callURI = new Uri(requestData.Request.Address.GetLeftPart(UriPartial.Authority));
                var cookieContainer = CookieHelper.GetUriCookieContainer(callURI);
                requestData.Request.CookieContainer = cookieContainer;
                
                string requestBody = CommonFunctions.XmlSerialize(typeof(System.Collections.Generic.List<LN.LMO.Shared.Contracts.Data.LogEntryData>),
                                                          logEntryList);
                var byteArray =
                    Encoding.UTF8.GetBytes(requestBody);
                using (Stream dataStream = requestData.Request.GetRequestStream())
                    dataStream.Write(byteArray, 0, byteArray.Length);
                
                // Reading the response completes the post, and returned cookies are stored for the
                // next request.
                using (HttpWebResponse response = (HttpWebResponse)requestData.Request.GetResponse())
                    CookieHelper.SetCookies(callURI, response.Cookies);
            }
            catch (Exception)
            {
               // Rethrows unchanged so the catch in PostDataToServer traces it.
               throw;
            }
        }
        /// <summary>
        /// Copies each field one to one, ClientUsed included, into the service's LogEntryData
        /// contract.
        /// </summary>
        private static LN.LMO.Shared.Contracts.Data.LogEntryData ConvertToLogEntryData(InstrumentationData logData)
        {
            return new LN.LMO.Shared.Contracts.Data.LogEntryData
            {
                Functionality = logData.Functionality,
                Category = logData.Category,
                UserId = logData.UserId,
                Timestamp = logData.Timestamp,
                AppType = logData.AppType,
                LmolaVersion = logData.LmoVersion,
                Details = logData.Details,
                LnGuid = logData.LNGUID,
                HostName = logData.HostName,
                Resource = logData.Resource,
                Ip = logData.Ip,
                OS = logData.OS,
                ScreenResolution = logData.ScreenResolution,
                WebId = logData.WebId,
                Citation = logData.Citation,
                ContentType = logData.ContentType,
                DocIdPage = logData.DocIdPage,
                HomeCSI = logData.HomeCSI,
                OfficeVersion = logData.OfficeVersion,
                BeginTimeStamp = logData.BeginTimeStamp,
                EndTimeStamp = logData.EndTimeStamp,
                ClientUsed = logData.ClientUsed,
            };
        }
        #endregion PrivateMethods
    }

    /// <summary>
    /// Carries one post between PostDataToServer and its send step: the record, its kind, whether
    /// it is a single entry, and the web request once it is created.
    /// </summary>
    public class InstrumentationServiceRequestData
    {
        #region Public Properties
        /// <summary>
        /// Set by PostDataToServer just before sending; null until then, which GetResponse reports
        /// and skips.
        /// </summary>
        public HttpWebRequest Request { get; set; }

        public InstrumentationType InstrumentationType { get; set; }

        public bool IsSingleEntry { get; set; }

        /// <summary>
        /// Holds an InstrumentationData, a Collection of them, or a FunctionalityErrorData; readers
        /// cast it according to InstrumentationType and, for logs, its runtime type.
        /// </summary>
        public object InstrumentationData { get; set; }
        #endregion Public Properties
    }
}
