/*
 * One StandInService runs on loopback for the whole class through the StandIn fixture, and entries
 * go through the shared Instrumentation.Current with the shipped settings. Every test writes into
 * the same printed output, so each test instance tags its entries with a fresh GUID in Category
 * and finds them by the line printed for each entry. Background posts are awaited by polling that
 * output, while synchronous calls are checked at once.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Diagnostics.Service;
using Telbeno.Lmo.Diagnostics.StandIn;
using Xunit;

namespace Telbeno.Lmo.Diagnostics.Tests
{
    /// <summary>
    /// The web-service client's jobs through Instrumentation.Current with the shipped settings,
    /// read from what the stand-in service printed.
    /// </summary>
    public class InstrumentationServiceClientTests : IClassFixture<InstrumentationServiceClientTests.StandIn>
    {
        private readonly StandIn m_StandIn;
        private readonly string m_Tag = Guid.NewGuid().ToString("N");

        public InstrumentationServiceClientTests(StandIn standIn)
        {
            m_StandIn = standIn;
        }

        /// <summary>
        /// The only test that logs single entries: the shutdown entry lowers the limit for good.
        /// </summary>
        [Fact]
        public void EntriesArriveOnceInListsOfTheLimitAndShutdownFlushesTheRest()
        {
            // int.Parse throws if LogEntriesLimit is missing from the settings.
            int limit = int.Parse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LogEntriesLimit"));
            // Twice the limit: a limit of 5 gives ten entries, which must arrive as two
            // InstrumentLogs requests of five each.
            string[] quick = Enumerable.Range(1, 2 * limit).Select(i => "quick " + i).ToArray();
            foreach (string functionality in quick)
            {
                Instrumentation.Current.InstrumentLog(Entry(functionality));
            }
            WaitForAll(quick);
            Assert.All(quick, functionality => Assert.StartsWith("InstrumentLogs request: " + limit + " entries",
                                                                 RequestOf(functionality)));

            Instrumentation.Current.InstrumentLog(Entry("before shutdown 1"));
            Instrumentation.Current.InstrumentLog(Entry("before shutdown 2"));
            Instrumentation.Current.InstrumentLog(Entry("shutdown"));
            WaitForAll("before shutdown 1", "before shutdown 2");
            // Both earlier entries arrive, but the shutdown entry itself never reaches the
            // service.
            Assert.Equal(0, Count("shutdown"));
        }

        [Fact]
        public void BatchArrivesAsOneList()
        {
            Instrumentation.Current.InstrumentLog(new Collection<InstrumentationData> { Entry("batch 1"), Entry("batch 2") });

            WaitForAll("batch 1", "batch 2");
            Assert.StartsWith("InstrumentLogs request: 2 entries", RequestOf("batch 1"));
            Assert.Contains("Functionality=batch 2, Category=" + m_Tag, RequestOf("batch 1"));
        }

        [Fact]
        public void SyncEntryAndSyncBatchArriveBeforeTheCallReturns()
        {
            Instrumentation.Current.InstrumentLogSync(Entry("sync"));
            // No wait: StandInService writes its lines before closing the response, so once the
            // sync call has returned they are in the output. A single entry goes to InstrumentLog,
            // a batch of one to InstrumentLogs.
            Assert.StartsWith("InstrumentLog request: 1 entries", RequestOf("sync"));

            Instrumentation.Current.InstrumentLogSync(new Collection<InstrumentationData> { Entry("sync batch") });
            Assert.StartsWith("InstrumentLogs request: 1 entries", RequestOf("sync batch"));
        }

        [Fact]
        public void ErrorArrivesAtTheErrorEndpoint()
        {
            Instrumentation.Current.InstrumentError(new FunctionalityErrorData { Functionality = m_Tag, Message = "failed" });

            // Polls for up to ten seconds because InstrumentError is not a sync call.
            Assert.True(SpinWait.SpinUntil(() => m_StandIn.Output.Contains("InstrumentError entry: Functionality=" + m_Tag + ", Message=failed,"),
                                           TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void CookieSetOnOneReplyComesBackWithTheNext()
        {
            Instrumentation.Current.InstrumentLogSync(Entry("first"));
            Instrumentation.Current.InstrumentLogSync(Entry("second"));

            // Takes the cookie printed as set on the first reply; the second request must print
            // that same cookie as brought, so the client has to keep it and send it back.
            string cookie = Regex.Match(RequestOf("first"), @"cookie set: (\S+)").Groups[1].Value;
            Assert.Contains("cookie brought: " + cookie + ",", RequestOf("second"));
        }

        private InstrumentationData Entry(string functionality)
        {
            return new InstrumentationData { Functionality = functionality, Category = m_Tag, Timestamp = DateTime.Now };
        }

        private string Line(string functionality)
        {
            // The Category part ties the line to this test instance, and because ", Category="
            // follows the value at once, quick 1 cannot match quick 10.
            return "entry: Functionality=" + functionality + ", Category=" + m_Tag + ",";
        }

        private int Count(string functionality)
        {
            return Regex.Matches(m_StandIn.Output, Regex.Escape(Line(functionality))).Count;
        }

        /// <summary>
        /// The request line and entry lines of the one request that carried the entry.
        /// </summary>
        private string RequestOf(string functionality)
        {
            // Splits before each line that starts with a word and " request:", giving one block
            // per request; StandInService writes each block in one call, so blocks do not
            // interleave. Single throws if no request, or more than one, carried the entry.
            return Regex.Split(m_StandIn.Output, @"(?m)^(?=\w+ request:)").Single(request => request.Contains(Line(functionality)));
        }

        /// <summary>
        /// Waits until every entry has arrived, then a little longer, and checks that each arrived
        /// once.
        /// </summary>
        private void WaitForAll(params string[] functionalities)
        {
            Assert.True(SpinWait.SpinUntil(() => functionalities.All(functionality => Count(functionality) > 0),
                                           TimeSpan.FromSeconds(10)));
            // The extra half second lets a late duplicate post show up before each entry is
            // required to appear exactly once.
            Thread.Sleep(500);
            Assert.All(functionalities, functionality => Assert.Equal(1, Count(functionality)));
        }

        /// <summary>
        /// The stand-in service on loopback for the tests of this class, printing to a string.
        /// </summary>
        public sealed class StandIn : IDisposable
        {
            private readonly StringWriter m_Text = new StringWriter();
            private readonly TextWriter m_Writer;
            private readonly StandInService m_Service;

            public StandIn()
            {
                // The service writes from its listening thread while tests read, so writes go
                // through a synchronized wrapper.
                m_Writer = TextWriter.Synchronized(m_Text);
                m_Service = new StandInService(m_Writer);
                m_Service.Start();
            }

            public string Output
            {
                get
                {
                    // The synchronized writer locks on itself for each write.
                    lock (m_Writer)
                    {
                        return m_Text.ToString();
                    }
                }
            }

            public void Dispose()
            {
                // Runs once, after every test of the class.
                m_Service.Stop();
            }
        }
    }
}
