/*
 * Runs the built example as a separate dotnet process in a fresh temporary folder, with chosen
 * settings rewritten in its copy of TelbenoSettings.xml. It then checks the text files the example
 * leaves there and what it printed. The example adds a ConsoleTraceListener, so the library's
 * trace messages reach the redirected standard output that RunExample returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Telbeno.Lmo.Diagnostics.Tests
{
    /// <summary>
    /// Runs the example, which calls Instrumentation.Current as an add-in does, in a folder of its
    /// own with changed settings beside it; the user folder ./ is then that folder.
    /// </summary>
    public sealed class ExampleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it with every copied and written file.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("example").FullName;

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void FileSystemClientWritesEntriesBatchAndError()
        {
            RunExample("InstrumentationServiceClientType", "FileSystem");

            // Seven lines in call order: three single entries, the sync entry, both batch entries,
            // then shutdown.
            Assert.Equal(new[] { "Search 1", "Search 2", "Search 3", "Open document", "Batch 1", "Batch 2", "shutdown" },
                         File.ReadLines(Path.Combine(m_Folder, "InstrumentationLog.txt")).
                         Select(line => Regex.Match(line, "^Functionality=([^,]*),").Groups[1].Value));
            Assert.StartsWith("Functionality=Insert citation, Message=Citation not found,",
                              File.ReadAllText(Path.Combine(m_Folder, "FunctionalityErrorData.txt")));
        }

        [Theory]
        [InlineData("EnableInstrumentation", "false", "Instrumentation is disabled.", 7)]
        [InlineData("InstrumentationServiceClientType", "Unknown", "Instrumentation service client type not configured.", 1)]
        public void NothingIsRecordedWithoutAClient(string key, string value, string trace, int times)
        {
            // Pairs are applied in order, so in the second case the test's own value replaces
            // FileSystem.
            string output = RunExample("InstrumentationServiceClientType", "FileSystem", key, value);

            Assert.Equal(times, Regex.Matches(output, Regex.Escape(trace)).Count);
            Assert.Empty(Directory.GetFiles(m_Folder, "*.txt"));
        }

        [Fact]
        public void ErrorLoggingDisabledRecordsOnlyUsageEntries()
        {
            string output = RunExample("InstrumentationServiceClientType", "FileSystem", "EnableErrorLogging", "false");

            Assert.Contains("Error logging is disabled.", output);
            // The 3 + 1 + 2 + 1 usage entries are still written while the error is not.
            Assert.Equal(7, File.ReadLines(Path.Combine(m_Folder, "InstrumentationLog.txt")).Count());
            Assert.False(File.Exists(Path.Combine(m_Folder, "FunctionalityErrorData.txt")));
        }

        /// <summary>
        /// Runs the example with the given settings changed, pairs of key and value, and returns
        /// what it printed.
        /// </summary>
        private string RunExample(params string[] settings)
        {
            foreach (string file in new[] { "Example.dll", "Example.deps.json", "Example.runtimeconfig.json",
                                            "Telbeno.Lmo.Diagnostics.dll", "LN.LMO.Shared.Contracts.dll", "TelbenoSettings.xml" })
            {
                // File.Copy does not overwrite, so RunExample can run only once per test instance.
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(m_Folder, file));
            }
            string settingsPath = Path.Combine(m_Folder, "TelbenoSettings.xml");
            XDocument document = XDocument.Load(settingsPath);
            for (int i = 0; i < settings.Length; i += 2)
            {
                // Each key must already be an element of the shipped settings, or Element returns
                // null and this throws; an odd count of arguments throws on settings[i + 1].
                document.Root.Element(settings[i]).Value = settings[i + 1];
            }
            document.Save(settingsPath);
            var start = new ProcessStartInfo("dotnet", "Example.dll") { WorkingDirectory = m_Folder, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
