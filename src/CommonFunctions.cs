using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Telbeno.Lmo.Helper
{
    /// <summary>
    /// Serialization and waiting helpers shared by the add-in.
    /// </summary>
    public static class CommonFunctions
    {
        #region Public Methods

        /// <summary>
        /// Serializes an object to XML text whose declaration says utf-8, as it is sent as UTF-8
        /// bytes.
        /// </summary>
        /// <param name="type">
        /// The type to serialize as.
        /// </param>
        /// <param name="value">
        /// The object to serialize.
        /// </param>
        /// <returns>
        /// The XML text.
        /// </returns>
        public static string XmlSerialize(Type type, object value)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(type).Serialize(writer, value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Blocks the caller until the task has completed. A fault of the task is not rethrown.
        /// </summary>
        /// <param name="task">
        /// The task to wait for.
        /// </param>
        public static void WaitWithPumping(Task task)
        {
            ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
        }

        #endregion Public Methods
    }
}
