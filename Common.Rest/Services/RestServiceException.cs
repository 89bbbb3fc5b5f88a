/*
 * An exception that carries the details of a failed REST response next to its message: status code
 * and description, raw body bytes, decoded content, content type, and headers mapping each name to
 * all of its values. These details are set through properties after construction. The constructors
 * follow the standard Exception pattern, including the serialization constructor.
 */
namespace Common.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.Serialization;

    public class RestServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public byte[] RawBytes { get; set; }

        public string Content { get; set; }

        public string ContentType { get; set; }

        public IDictionary<string, IEnumerable<string>> Headers { get; set; }

        public RestServiceException()
        {
        }

        protected RestServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public RestServiceException(string message) : base(message)
        {
        }

        public RestServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
