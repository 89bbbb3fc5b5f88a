using System.Collections.Generic;

namespace Common.Queries
{
    /// <summary>
    /// Common query to fetch entities by their IDs.
    /// </summary>
    public class FetchMultipleByIdQuery<TId>
    {
        /// <summary>
        /// A null Ids is not replaced with an empty sequence here.
        /// </summary>
        public IEnumerable<TId> Ids { get; set; }
    }

    /// <summary>
    /// TOther only tags the entity type and adds no members.
    /// </summary>
    public class FetchMultipleByIdQuery<TId, TOther> : FetchMultipleByIdQuery<TId>
    {
    }

    public class FetchMultipleByIdQuery : FetchMultipleByIdQuery<object>
    {        
    }
 
    /// <summary>
    /// Object ids tagged with the entity type TOther.
    /// </summary>
    public class FetchMultipleByIdQueryOf<TOther> : FetchMultipleByIdQuery<object, TOther>
    {}
}
