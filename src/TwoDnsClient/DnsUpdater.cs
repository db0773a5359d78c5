/*
 * Talks to two web services through WebClient. GetPublicIPAddress asks a lookup URL for a JSON
 * object that holds only an "IP" key. UpdateIpAddress sends a hostname and an address to an update
 * URL with network credentials, then reads the text reply. Successful calls store the address and
 * timestamps in static fields, so every instance shares them; one static lock guards those fields,
 * and the instance properties read them back. Transport failures become an UpdateException that
 * carries the WebException, with readable text from GetErrorTextFromWebException.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace TwoDnsClient
{
    class DnsUpdater
    {
        /// <summary>
        /// Thrown for failures the caller should report. WebException stays null when the service
        /// answered but refused the request, as with an unknown hostname.
        /// </summary>
        public class UpdateException : Exception
        {
            public WebException              WebException;

            public UpdateException(string message) : base(message)
            {
                WebException = null;
            }

            public UpdateException(string message, WebException e)
                : base(message)
            {
                this.WebException = e;
            }
        }

        /// <summary>
        /// Shared by all instances. The static constructor sets IPAddress.None and
        /// DateTime.MinValue, which mean nothing has been retrieved or updated yet.
        /// </summary>
        public static IPAddress currentPublicIP;
        public static DateTime  lastRetrieve;
        public static DateTime  lastUpdate;

        private static object lockObject;

        public const string DefaultIpLookupUrl = "http://ip-lookup.example";
        public const string DefaultUpdateUrl = "https://update.twodns.de/update";

        private string ipLookupUrl;
        private string updateUrl;

        static DnsUpdater()
        {
            lockObject = new object();
            currentPublicIP = IPAddress.None;
            lastRetrieve = DateTime.MinValue;
            lastUpdate = DateTime.MinValue;
        }

        public DnsUpdater(string ipLookupUrl, string updateUrl)
        {
            this.ipLookupUrl = ipLookupUrl;
            this.updateUrl = updateUrl;
        }

        public IPAddress GetPublicIPAddress()
        {
            WebClient webif = new WebClient();
            // NoCacheNoStore forces a fresh request each time, so a cached reply cannot report an
            // address that has since changed.
            webif.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                string result = webif.DownloadString(ipLookupUrl);
                var dict = (Dictionary<string, object>)serializer.DeserializeObject(result);
                // A reply is accepted only if its object has exactly one key, "IP". A reply with
                // extra keys, or without that key, falls through to IPAddress.None.
                if (dict.Count == 1 && dict.ContainsKey("IP"))
                {
                    IPAddress ip = IPAddress.Parse((string)dict["IP"]);
                    lock (lockObject)
                    {
                        currentPublicIP = ip;
                        lastRetrieve = DateTime.Now;
                    }
                    return ip; 
                }
            }
            catch (WebException e)
            {
                throw new UpdateException(GetErrorTextFromWebException(e), e);
            }
            catch (ArgumentException)
            {
                // no IP received
            }
            catch (FormatException)
            {
                // no valid IP received
            }
            // Reached when the JSON has another shape, or when the deserializer or IPAddress.Parse
            // raised ArgumentException or FormatException. Callers must test for IPAddress.None
            // instead of expecting an exception.
            return IPAddress.None;
        }

        public bool UpdateIpAddress(string hostname, string username, string password, IPAddress addr)
        {
            WebClient webif = new WebClient();
            webif.Credentials = new NetworkCredential(username, password);
            string result = string.Empty;

            try
            {
                result = webif.DownloadString(string.Format("{0}?hostname={1}&ip={2}", updateUrl, hostname, addr.ToString()));

                // The reply is upper-cased before the test, so "good ..." also counts; success
                // needs the text GOOD followed by a space at the start.
                if (result.ToUpper().StartsWith("GOOD "))
                {
                    lock (lockObject)
                    {
                        lastUpdate = DateTime.Now;
                    }
                    return true;
                }
                else if (result.ToUpper().Equals("NOHOST"))
                    throw new UpdateException("Hostname unbekannt");
            }
            catch (WebException e)
            {
                throw new UpdateException(GetErrorTextFromWebException(e), e);
            }
            // Any other reply returns false rather than throwing. The NOHOST UpdateException is
            // not a WebException, so it passes the catch above unchanged.
            return false;
        }

        /// <summary>
        /// Each getter takes the same lock as the writers, so a read never interleaves with an
        /// update made on another thread.
        /// </summary>
        public IPAddress CurrentPublicIP
        {
            get
            {
                lock (lockObject)
                {
                    return currentPublicIP;
                }
            }
        }

        public DateTime LastRetrieve
        {
            get 
            { 
                lock(lockObject)
                {
                    return lastRetrieve;
                }
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                lock (lockObject)
                {
                    return lastUpdate;
                }
            }
        }

        /// <summary>
        /// For an HTTP error response, status 401, 403 and 408 map to fixed German messages and any
        /// other status to the server's status description. A DNS failure gets its own message.
        /// Every other case returns the enum name, such as Timeout or ConnectFailure.
        /// </summary>
        public static string GetErrorTextFromWebException(WebException e)
        {
            if (e.Status == WebExceptionStatus.ProtocolError && e.Response != null)
            {
                HttpWebResponse resp = (HttpWebResponse)e.Response;
                if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    return "Benutzername/Kennwort falsch";
                if (resp.StatusCode == HttpStatusCode.Forbidden)
                    return "Aktion verboten";
                if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                    return "Zeitüberschreitung"; 
                return resp.StatusDescription;
            }
            else if (e.Status == WebExceptionStatus.NameResolutionFailure)
                return "Hostname konnte nicht aufgelöst werden";

            return e.Status.ToString();
        }
    }
}
