/*
 * Breaks an object's query-string form into key/value items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Common.Services
{
    public class DefaultRestServiceQueryStringSerializer : IRestServiceQueryStringSerializer
    {
        public string PartSeparator = "&";
        public string KeyValueSeparator = "=";

        public IEnumerable<QueryStringItem> SerializeQueryString(object query)
        {
            // "a=1&b=2" yields (a,1) and (b,2); an empty segment from "&&" is dropped, and for
            // "c=x=y" only "x" is kept as the value. Splitting runs lazily on enumeration.
            return query.ToQueryString()
                        .Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split(new[] { "=" }, StringSplitOptions.None))
                        .Select(part => new QueryStringItem { Key = part[0], Value = part[1] });
        }
    }
}
