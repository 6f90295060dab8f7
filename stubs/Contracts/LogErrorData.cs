// Stand-in for the web service's data contract of one error entry, which can't be had here: the
// members that InstrumentationServiceClient assigns, serialized with XmlSerializer.
using System;

namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// One error entry as the web service receives it.
    /// </summary>
    public class LogErrorData
    {
        #region Public Properties
        public string Functionality { get; set; }

        public string Message { get; set; }

        public string UserId { get; set; }

        public DateTime Timestamp { get; set; }

        public string AppType { get; set; }

        public string LmolaVersion { get; set; }

        public string StackTrace { get; set; }

        public string LnGuid { get; set; }
        #endregion Public Properties
    }
}
