/*
 * Turns ArcGIS failures into one exception type that can come from either an error object parsed
 * from a response body or from the failed HTTP response itself. Each source gets its own message
 * format. The serialization constructor and GetObjectData write and read the same four keys, so
 * the custom state survives a serialize and restore.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Auth.Esri.ResourceObjects;
using PelsaVik.Client.Auth.Extensions;

namespace PelsaVik.Client.Auth.Esri
{
    [Serializable]
    internal class ArcGisException : Exception
    {
     
        /// <summary>
        /// Copies code, extended code, URI and the raw response token so callers can inspect the
        /// server's original reply.
        /// </summary>
        public ArcGisException(Error error, Uri uri, JToken content) : base(GetMessageString(error, uri))
        {
            Code = error.Code;
            ExtendedCode = error.ExtendedCode;
            Uri = uri;
            OriginalContent = content;
        }

        /// <summary>
        /// Only Uri is set here; Code and ExtendedCode keep their default of 0 and OriginalContent
        /// stays null.
        /// </summary>
        public ArcGisException(HttpResponseMessage response) : base(GetMessageString(response))
        {
            Uri = response.RequestMessage.RequestUri;
        }

       

        protected ArcGisException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Code = info.GetInt32("Code");
            ExtendedCode = info.GetInt32("ExtendedCode");

            // Uri is stored as a string because Uri is read back from text; a null or blank value
            // leaves Uri null.
            var u = info.GetString("Uri");

            if (!String.IsNullOrWhiteSpace(u))
                Uri = new Uri(u);

            // The "as" cast yields null rather than throwing when the stored value is absent or
            // not a JToken.
            OriginalContent = info.GetValue("OriginalContent", typeof(JToken)) as JToken;
        }

        /// <summary>
        /// Error code for the exception if any.
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Some ArcGIS services return the extended error code if any. -1 if none is present.
        /// </summary>
        public int ExtendedCode { get; }

        /// <summary>
        /// The URL that caused the exception.
        /// </summary>
        public Uri Uri { get; }
            
        public JToken OriginalContent { get; set; }
     

        
        private static string GetMessageString(Error error, Uri uri)
        {
            // For Code 400, Message "Bad request", this gives "Error code '400' : 'Bad request'
            // URL " followed by the uri.
            var message = string.Format("Error code '{0}' : '{1}' URL {2}", error.Code, error.Message, uri);

            return message;
        }

        private static string GetMessageString(HttpResponseMessage response)
        {
            // A null response gives an empty message instead of throwing inside the base
            // constructor call.
            if (response == null)
                return string.Empty;

            var method = "?";
            var url = "?";
            // StatusCode.ToString() yields the enum name, such as "NotFound", so a response
            // without a request reads "? on URL ? failed with status code NotFound".
            var statusCode = response.StatusCode.ToString();

            if (response?.RequestMessage != null)
            {
                method = response.RequestMessage.Method.Method;
                url = response.RequestMessage.RequestUri.ToString();
            }

            var message = $"{method} on URL {url} failed with status code {statusCode}";

            return message;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Code", Code);
            info.AddValue("ExtendedCode", ExtendedCode);
            // Keys here must match the names read in the serialization constructor.
            info.AddValue("Uri", Uri?.ToString());

            info.AddValue("OriginalContent", OriginalContent);
        }
    }
}
