// Stand-in for the instrumentation web service, which can't be had here. It listens on loopback
// at the address the settings name (LMOLAServiceUrl + InstrumentationServiceUri), reads the XML
// that InstrumentationServiceClient posts with the stand-in contracts, prints a line per request
// and per entry, and answers 200 with a session cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Diagnostics.StandIn
{
    /// <summary>
    /// Takes the posts at InstrumentLogUri and InstrumentLogsUri (a list of LogEntryData) and at
    /// InstrumentErrorUri (one LogErrorData), one request at a time.
    /// </summary>
    public sealed class StandInService
    {
        #region Private Fields
        private const string SessionCookieName = "LmoSession";
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly TextWriter m_Output;
        private Thread m_ListenThread;
        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Creates the service at the address the settings name.
        /// </summary>
        /// <param name="output">
        /// Where the lines of each request are written.
        /// </param>
        public StandInService(TextWriter output)
        {
            m_Output = output;
            m_Listener.Prefixes.Add(Setting("LMOLAServiceUrl") + Setting("InstrumentationServiceUri"));
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Starts listening.
        /// </summary>
        public void Start()
        {
            m_Listener.Start();
            m_ListenThread = new Thread(Listen) { IsBackground = true };
            m_ListenThread.Start();
        }

        /// <summary>
        /// Stops listening once the request in hand is answered.
        /// </summary>
        public void Stop()
        {
            m_Listener.Close();
            m_ListenThread.Join();
        }

        #endregion Public Methods

        #region Private Methods

        private static string Setting(string key)
        {
            return TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue(key);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string endpoint = context.Request.Url.Segments.Last();
            Cookie brought = context.Request.Cookies[SessionCookieName];
            var session = new Cookie(SessionCookieName,
                                     brought == null ? Guid.NewGuid().ToString("N") : brought.Value, "/");
            var text = new StringBuilder();
            try
            {
                IList<object> entries;
                if (endpoint == Setting("InstrumentErrorUri"))
                {
                    entries = new[] { new XmlSerializer(typeof(LogErrorData)).Deserialize(context.Request.InputStream) };
                }
                else if (endpoint == Setting("InstrumentLogUri") || endpoint == Setting("InstrumentLogsUri"))
                {
                    entries = ((List<LogEntryData>)new XmlSerializer(typeof(List<LogEntryData>)).
                               Deserialize(context.Request.InputStream)).Cast<object>().ToList();
                }
                else
                {
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    text.AppendFormat(CultureInfo.CurrentCulture, "{0} request: unknown endpoint{1}", endpoint, Environment.NewLine);
                    return;
                }
                text.AppendFormat(CultureInfo.CurrentCulture, "{0} request: {1} entries, cookie brought: {2}, cookie set: {3}{4}",
                                  endpoint, entries.Count, brought == null ? "none" : brought.ToString(), session, Environment.NewLine);
                foreach (object entry in entries)
                {
                    text.AppendFormat(CultureInfo.CurrentCulture, "{0} entry: {1}{2}", endpoint,
                                      string.Join(", ", entry.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(entry))),
                                      Environment.NewLine);
                }
                context.Response.SetCookie(session);
            }
            catch (InvalidOperationException exception)
            {
                // XmlSerializer could not read the body.
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                text.AppendFormat(CultureInfo.CurrentCulture, "{0} request: unreadable body, {1}{2}", endpoint, exception.Message, Environment.NewLine);
            }
            finally
            {
                m_Output.Write(text.ToString());
                context.Response.Close();
            }
        }

        #endregion Private Methods
    }
}
