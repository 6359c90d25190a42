using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WDOrionAPI.Common
{
    /// <summary>
    /// What the device and the portal clients share: the base address, the credentials sent with
    /// every request, the logging hooks, and JSON over HTTP. Failures surface as the
    /// WebException that HttpWebRequest raises, so callers can tell a 401 from no answer.
    /// </summary>
    public abstract class OrionClient : IDisposable
    {
        #region Properties

        /// <summary> The address that request paths are resolved against. </summary>
        public Uri BaseUri { get; protected set; }

        /// <summary> Milliseconds a request may take. </summary>
        public int Timeout { get; set; }

        /// <summary> Logging hooks: message, location, force. </summary>
        public Action<string, string, bool> ActionLogString { get; set; }
        public Action<string, string, bool> ActionLogError { get; set; }
        public Action<Stream, string, bool> ActionLogStream { get; set; }

        /// <summary> User name or device user id sent as HTTP Basic credentials; none when empty. </summary>
        protected abstract string CredentialUser { get; }
        protected abstract string CredentialSecret { get; }

        #endregion

        #region Construction

        /// <summary>
        /// A host without a scheme, such as "portal.example:8080", is taken as https. A '\' is read
        /// as '/', so "https:\\host:443" works too.
        /// </summary>
        protected OrionClient(string url, int timeout)
        {
            var address = (url ?? string.Empty).Trim().Replace('\\', '/');
            if (address.IndexOf("://", StringComparison.Ordinal) < 0)
            {
                address = address.StartsWith("//") ? "https:" + address : "https://" + address;
            }
            if (!address.EndsWith("/"))
            {
                address += "/";
            }
            BaseUri = new Uri(address);
            Timeout = timeout > 0 ? timeout : 100000;
        }

        #endregion

        #region Requests

        /// <summary> Builds the address of a route with its escaped query values; null values are left out. </summary>
        public Uri BuildUri(string route, params string[] query)
        {
            var builder = new StringBuilder(route);
            for (int i = 0; i + 1 < query.Length; i += 2)
            {
                if (query[i + 1] != null)
                {
                    builder.Append(builder.ToString().Contains("?") ? '&' : '?');
                    builder.AppendFormat("{0}={1}", query[i], Uri.EscapeDataString(query[i + 1]));
                }
            }
            return new Uri(BaseUri, builder.ToString());
        }

        /// <summary> Sends one request and returns the whole answer body. </summary>
        protected byte[] Send(string method, Uri uri, byte[] body, string contentType = "application/json")
        {
            LogString(string.Format("{0} {1}", method, uri), "OrionClient.Send", false);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            request.KeepAlive = false;
            if (!string.IsNullOrEmpty(CredentialUser))
            {
                var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(CredentialUser + ":" + (CredentialSecret ?? string.Empty)));
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + token;
            }
            try
            {
                if (body != null)
                {
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                else if (method != "GET" && method != "DELETE")
                {
                    request.ContentLength = 0;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch (WebException ex)
            {
                LogError(string.Format("{0} {1} - {2}", method, uri, ex.Message), "OrionClient.Send", false);
                throw;
            }
        }

        /// <summary> Sends an object as JSON (or nothing) and reads the answer as T. </summary>
        protected T Call<T>(string method, Uri uri, object body = null)
        {
            var answer = Send(method, uri, body == null ? null : ToJson(body));
            if (ActionLogStream != null && Orion.IsLogging)
            {
                using (var log = new MemoryStream(answer))
                {
                    ActionLogStream(log, "OrionClient.Call", false);
                }
            }
            return answer.Length == 0 ? default(T) : FromJson<T>(answer);
        }

        /// <summary> As Call, but a 404 answer gives null. </summary>
        protected T Find<T>(Uri uri) where T : class
        {
            try
            {
                return Call<T>("GET", uri);
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
        }

        #endregion

        #region JSON

        public static byte[] ToJson(object value)
        {
            using (var memory = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(memory, value);
                return memory.ToArray();
            }
        }

        public static T FromJson<T>(byte[] json)
        {
            using (var memory = new MemoryStream(json))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(memory);
            }
        }

        #endregion

        #region Logging

        protected void LogString(string message, string location, bool forceLogging)
        {
            if (ActionLogString != null)
            {
                ActionLogString(message, location, forceLogging);
            }
        }

        protected void LogError(string message, string location, bool forceLogging)
        {
            if (ActionLogError != null)
            {
                ActionLogError(message, location, forceLogging);
            }
        }

        #endregion

        #region IDisposable

        /// <summary> Requests are not kept open between calls, so there is nothing to release but the hooks. </summary>
        public virtual void Dispose()
        {
            ActionLogString = null;
            ActionLogError = null;
            ActionLogStream = null;
        }

        #endregion
    }
}
