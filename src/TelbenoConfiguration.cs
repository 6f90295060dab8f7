using System;
using System.IO;
using System.Xml.Linq;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// Reads the settings file TelbenoSettings.xml beside this assembly: one element per key under
    /// the root element.
    /// </summary>
    public sealed class TelbenoConfiguration
    {
        #region Private Fields
        private const string SettingsFileName = "TelbenoSettings.xml";
        private static readonly TelbenoConfiguration m_Instance = new TelbenoConfiguration();
        private readonly XElement m_Settings = new XElement("Settings");
        #endregion Private Fields

        #region Constructors
        private TelbenoConfiguration()
        {
            try
            {
                string folder = Path.GetDirectoryName(typeof(TelbenoConfiguration).Assembly.Location);
                m_Settings = XDocument.Load(Path.Combine(folder, SettingsFileName)).Root;
            }
            catch (Exception exception)
            {
                // Without the file every setting reads as absent.
                AddInTrace.WriteException(exception);
            }
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the settings read once per process.
        /// </summary>
        public static TelbenoConfiguration TelbenoConfigurationInstance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Gets the configured user folder, as it stands in the settings.
        /// </summary>
        public string TelbenoUserFolderPath
        {
            get { return GetSingleValue("TelbenoUserFolderPath"); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets the value of one setting.
        /// </summary>
        /// <param name="key">
        /// The setting's element name.
        /// </param>
        /// <returns>
        /// The value, or null when the setting is absent.
        /// </returns>
        public string GetSingleValue(string key)
        {
            XElement setting = m_Settings.Element(key);
            return setting == null ? null : setting.Value;
        }

        #endregion Public Methods
    }
}
