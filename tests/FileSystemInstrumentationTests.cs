/*
 * Drives a FileSystemInstrumentation directly and reads back InstrumentationLog.txt and
 * FunctionalityErrorData.txt from the configured user folder. Those files are shared and only
 * grow, so each test instance puts a fresh GUID in Category, or in Functionality for errors, and
 * looks only at lines carrying it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Diagnostics.Service;
using Xunit;

namespace Telbeno.Lmo.Diagnostics.Tests
{
    /// <summary>
    /// The file-system client's jobs, read back from the two files in the user folder.
    /// </summary>
    public class FileSystemInstrumentationTests
    {
        private readonly FileSystemInstrumentation m_Client = new FileSystemInstrumentation();
        private readonly string m_Tag = Guid.NewGuid().ToString("N");

        [Fact]
        public void EntryAndSyncEntryAppendOneLineEach()
        {
            m_Client.InstrumentLog(Entry("log"));
            m_Client.InstrumentLogSync(Entry("sync"));

            // Comparing the whole array also checks that the lines appear in call order.
            Assert.Equal(new[] { "Functionality=log", "Functionality=sync" }, TaggedLines("InstrumentationLog.txt"));
        }

        [Fact]
        public void BatchAndSyncBatchAppendEveryEntry()
        {
            m_Client.InstrumentLog(new Collection<InstrumentationData> { Entry("batch 1"), Entry("batch 2") });
            m_Client.InstrumentLogSync(new Collection<InstrumentationData> { Entry("sync batch") });

            Assert.Equal(new[] { "Functionality=batch 1", "Functionality=batch 2", "Functionality=sync batch" },
                         TaggedLines("InstrumentationLog.txt"));
        }

        [Fact]
        public void ErrorAppendsOneLineToTheErrorFile()
        {
            m_Client.InstrumentError(new FunctionalityErrorData { Functionality = m_Tag, Message = "failed" });

            Assert.Equal(new[] { "Functionality=" + m_Tag }, TaggedLines("FunctionalityErrorData.txt"));
        }

        [Fact]
        public void NullEntryIsTracedAndNothingIsWritten()
        {
            string path = UserFile("InstrumentationLog.txt");
            // Writes one entry first so the file exists and its length can be measured.
            m_Client.InstrumentLog(Entry("before"));
            long length = new FileInfo(path).Length;
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);

            m_Client.InstrumentLog((InstrumentationData)null);

            // Trace.Listeners is process-wide, so the listener comes off before the asserts can
            // throw.
            Trace.Listeners.Remove(listener);
            Assert.Contains("Instrumentation data is null.", trace.ToString());
            Assert.Equal(length, new FileInfo(path).Length);
        }

        private static string UserFile(string name)
        {
            // Plain concatenation: the configured folder must end with a separator, as in ./
            // giving ./InstrumentationLog.txt.
            return TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + name;
        }

        private InstrumentationData Entry(string functionality)
        {
            return new InstrumentationData { Functionality = functionality, Category = m_Tag };
        }

        /// <summary>
        /// The first field of each line of this test's entries.
        /// </summary>
        private string[] TaggedLines(string name)
        {
            // Split keeps the text before the first comma and space, e.g. Functionality=batch 1; a
            // Functionality value that itself holds a comma and space would be cut short.
            return File.ReadLines(UserFile(name)).Where(line => line.Contains(m_Tag)).
                Select(line => line.Split(", ")[0]).ToArray();
        }
    }
}
