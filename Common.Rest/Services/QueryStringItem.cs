/*
 * Holds one key and value of a query string.
 */
using System.Security.Cryptography;

namespace Common.Services
{
    public class QueryStringItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
