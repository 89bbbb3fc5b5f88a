/*
 * A fully resolved request target: an absolute URI plus an HTTP method.
 */
using System;

namespace Common.Services
{
    public class RestOperation
    {
        public RestOperation(Uri path, string method)
        {
            Path = path;
            Method = method;
        }

        public Uri Path { get; set; }
        public string Method { get; set; }

        public static RestOperation FromPart(Uri basePath, RestOperationPart part)
        {
            return new RestOperation(new Uri(basePath, part.Path), part.Method);
        }
    }
}
