using System.Collections.ObjectModel;

namespace Telbeno.Lmo.Diagnostics.Service
{
    /// <summary>
    /// What the add-in calls to record usage and error entries.
    /// </summary>
    public interface IInstrumentation
    {
        void InstrumentLog(InstrumentationData logData);

        void InstrumentLog(Collection<InstrumentationData> logData);

        void InstrumentLogSync(InstrumentationData logData);

        void InstrumentLogSync(Collection<InstrumentationData> logData);

        void InstrumentError(FunctionalityErrorData errorData);
    }

    /// <summary>
    /// A client that records the entries: in files, or at a web service.
    /// </summary>
    public interface IInstrumentationServiceClient : IInstrumentation
    {
    }
}
