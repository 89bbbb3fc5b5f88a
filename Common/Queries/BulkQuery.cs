using System.Collections.Generic;
using System.Linq;

namespace Common.Queries
{
    /// <summary>
    /// this pattern is useful when passing a _bulk_ of queries to an endpoint. Use with POST requests. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
	public class BulkQuery<T>
	{
        public IEnumerable<T> Queries { get; set; }

        /// <summary>
        /// Copies the queries into an array. Throws if Queries was never set.
        /// </summary>
        public T[] GetQueries() => Queries.ToArray();
    
	}    
}
