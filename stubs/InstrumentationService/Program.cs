// Starts the stand-in for the instrumentation web service until Ctrl+C.
using System;
using System.Threading;
using Telbeno.Lmo.Common;

namespace Telbeno.Lmo.Diagnostics.StandIn
{
    /// <summary>
    /// Runs the stand-in service in the console.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            var service = new StandInService(Console.Out);
            service.Start();
            Console.WriteLine("Stand-in instrumentation service listening at {0}{1}; Ctrl+C stops it.",
                              TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LMOLAServiceUrl"),
                              TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("InstrumentationServiceUri"));
            stopped.WaitOne();
            service.Stop();
            Console.WriteLine("Stopped.");
        }
    }
}
