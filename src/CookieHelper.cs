using System;
using System.Collections.Generic;
using System.Net;

namespace Telbeno.Lmo.Helper
{
    /// <summary>
    /// Keeps one cookie container per scheme and authority, so a cookie that a host set on one
    /// reply is sent back with the next request to it.
    /// </summary>
    public static class CookieHelper
    {
        #region Private Fields
        private static readonly Dictionary<string, CookieContainer> m_Containers =
            new Dictionary<string, CookieContainer>();
        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Gets the cookie container kept for the uri's scheme and authority.
        /// </summary>
        /// <param name="uri">
        /// The address called.
        /// </param>
        /// <returns>
        /// The container, created on first use.
        /// </returns>
        public static CookieContainer GetUriCookieContainer(Uri uri)
        {
            string key = uri.GetLeftPart(UriPartial.Authority);
            lock (m_Containers)
            {
                CookieContainer container;
                if (!m_Containers.TryGetValue(key, out container))
                {
                    container = new CookieContainer();
                    m_Containers.Add(key, container);
                }
                return container;
            }
        }

        /// <summary>
        /// Stores a reply's cookies in the container kept for the uri.
        /// </summary>
        /// <param name="uri">
        /// The address called.
        /// </param>
        /// <param name="cookies">
        /// The cookies of the reply.
        /// </param>
        public static void SetCookies(Uri uri, CookieCollection cookies)
        {
            GetUriCookieContainer(uri).Add(uri, cookies);
        }

        #endregion Public Methods
    }
}
