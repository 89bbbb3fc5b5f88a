/*
 * Mutable settings holder with defaults: an attribute ignore list holding the single entry
 * "*Ignore*", an empty property ignore list, a comma separator, and key and value callbacks that
 * start out null.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class QueryStringSerializationOptions
    {
        public IList<string> AttributesToIgnore { get; set; } = new List<string> { "*Ignore*" };
        public IList<string> PropertiesToIgnore { get; set; } = new List<string>();
        public Func<string, string> OnKey { get; set; }
        public string Separator { get; set; } = ",";
        public Func<object, String> OnValue { get; set; }
    }
}
