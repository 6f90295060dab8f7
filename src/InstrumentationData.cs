/*
 * Plain property bags for the two kinds of entry the add-in records, a usage entry and an error
 * entry, plus an enum naming which kind a request carries. They hold no logic and nothing here
 * checks a value, so any string property may be left null.
 */
using System;

namespace Telbeno.Lmo.Diagnostics.Service
{
    /// <summary>
    /// One usage entry of the add-in.
    /// </summary>
    public class InstrumentationData
    {
        #region Public Properties
        /// <summary>
        /// Tests find written usage entries by a leading Functionality= field; in the error entry
        /// they expect Functionality= followed by Message=.
        /// </summary>
        public string Functionality { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// DateTime is not nullable: an entry built without it, as in the file-system tests,
        /// carries DateTime.MinValue, and the same goes for BeginTimeStamp and EndTimeStamp.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public string UserId { get; set; }

        public string AppType { get; set; }

        public string LmoVersion { get; set; }

        public string Details { get; set; }

        public string OfficeVersion { get; set; }

        public string ScreenResolution { get; set; }

        public string LNGUID { get; set; }

        public string HostName { get; set; }

        public string Resource { get; set; }

        public string Ip { get; set; }

        public string OS { get; set; }

        public string WebId { get; set; }

        public string Citation { get; set; }

        public string ContentType { get; set; }

        public string DocIdPage { get; set; }

        public string HomeCSI { get; set; }

        public DateTime BeginTimeStamp { get; set; }

        public DateTime EndTimeStamp { get; set; }

        public string ClientUsed { get; set; }
        #endregion Public Properties
    }

    /// <summary>
    /// One error entry of the add-in.
    /// </summary>
    public class FunctionalityErrorData
    {
        #region Public Properties
        public string Functionality { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }

        public DateTime Timestamp { get; set; }

        public string UserId { get; set; }

        public string AppType { get; set; }

        public string LmoVersion { get; set; }

        public string OfficeVersion { get; set; }

        public string ScreenResolution { get; set; }

        public string LNGUID { get; set; }
        #endregion Public Properties
    }

    /// <summary>
    /// The kind of entry a request carries.
    /// </summary>
    public enum InstrumentationType
    {
        /// <summary>
        /// Log is 0 and ErrorLog is 1, so an unset field of this type reads as Log.
        /// </summary>
        Log,
        ErrorLog
    }
}
