// Stand-in for the web service's data contract of one usage entry, which can't be had here: the
// members that InstrumentationServiceClient assigns, serialized with XmlSerializer.
using System;

namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// One usage entry as the web service receives it.
    /// </summary>
    public class LogEntryData
    {
        #region Public Properties
        public string Functionality { get; set; }

        public string Category { get; set; }

        public string UserId { get; set; }

        public DateTime Timestamp { get; set; }

        public string AppType { get; set; }

        public string LmolaVersion { get; set; }

        public string Details { get; set; }

        public string LnGuid { get; set; }

        public string HostName { get; set; }

        public string Resource { get; set; }

        public string Ip { get; set; }

        public string OS { get; set; }

        public string ScreenResolution { get; set; }

        public string WebId { get; set; }

        public string Citation { get; set; }

        public string ContentType { get; set; }

        public string DocIdPage { get; set; }

        public string HomeCSI { get; set; }

        public string OfficeVersion { get; set; }

        public DateTime BeginTimeStamp { get; set; }

        public DateTime EndTimeStamp { get; set; }

        public string ClientUsed { get; set; }
        #endregion Public Properties
    }
}
