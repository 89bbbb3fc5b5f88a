/*
 * A relative path with its HTTP verb, not yet tied to a host; AsOperation resolves it against a
 * base URI.
 */
using System;

namespace Common.Services
{
    public class RestOperationPart
    {
        public RestOperationPart(string path, string method)
        {
            Path = path;
            Method = method;
        }

        public string Path { get; set; }
        public string Method { get; set; }

        /// <summary>
        /// Delegates to RestOperation.FromPart, so the trailing-slash rules of Uri resolution apply
        /// to basePath.
        /// </summary>
        public RestOperation AsOperation(Uri basePath) => RestOperation.FromPart(basePath, this);

        /// <summary>
        /// Factory methods that pair a path with one upper-case verb each; the path is stored as
        /// given, without escaping or validation.
        /// </summary>
        public static RestOperationPart Post(string path) => new RestOperationPart(path, "POST");
        public static RestOperationPart Get(string path) => new RestOperationPart(path, "GET");
        public static RestOperationPart Put(string path) => new RestOperationPart(path, "PUT");
        public static RestOperationPart Patch(string path) => new RestOperationPart(path, "PATCH");
        /// <summary>
        /// OPTIONS has a factory here, unlike the verb helpers on IRestService.
        /// </summary>
        public static RestOperationPart Options(string path) => new RestOperationPart(path, "OPTIONS");
        public static RestOperationPart Delete(string path) => new RestOperationPart(path, "DELETE");
        public static RestOperationPart Head(string path) => new RestOperationPart(path, "HEAD");
    }
}
