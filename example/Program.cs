// Calls the instrumentation library as an add-in would, through Instrumentation.Current.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Telbeno.Lmo.Diagnostics.Service;

namespace Telbeno.Lmo.Diagnostics.Example
{
    /// <summary>
    /// Records a few usage entries, a batch and an error, then shuts down.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            for (int i = 1; i <= 3; i++)
            {
                Instrumentation.Current.InstrumentLog(Entry("Search " + i));
            }
            Instrumentation.Current.InstrumentLogSync(Entry("Open document"));
            Instrumentation.Current.InstrumentLog(new Collection<InstrumentationData> { Entry("Batch 1"), Entry("Batch 2") });
            try
            {
                throw new InvalidOperationException("Citation not found");
            }
            catch (InvalidOperationException exception)
            {
                Instrumentation.Current.InstrumentError(new FunctionalityErrorData
                {
                    Functionality = "Insert citation",
                    Message = exception.Message,
                    StackTrace = exception.StackTrace,
                    Timestamp = DateTime.Now,
                    UserId = Environment.UserName,
                    AppType = "Word",
                    LmoVersion = "1.0"
                });
            }
            // Flushes the entries the service client still buffers.
            Instrumentation.Current.InstrumentLog(Entry("shutdown"));
            // The service client posts in the background: give the posts time to finish.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            Console.WriteLine("Done.");
        }

        private static InstrumentationData Entry(string functionality)
        {
            return new InstrumentationData
            {
                Functionality = functionality,
                Category = "Example",
                Timestamp = DateTime.Now,
                UserId = Environment.UserName,
                AppType = "Word",
                LmoVersion = "1.0"
            };
        }
    }
}
