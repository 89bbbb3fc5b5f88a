/*
 * Converts a query's id to common types through As(); each property re-reads Id and converts it on
 * every access.
 */
using System;

namespace Common.Queries
{
    public static class FetchByIdQueryExtensions
    {
        public static ConversionHelper<TId> As<TId>(this FetchByIdQuery<TId> query)
        {
            return new ConversionHelper<TId>(query);
        }

        public class ConversionHelper<TId>
        {
            private readonly FetchByIdQuery<TId> _query;

            public ConversionHelper(FetchByIdQuery<TId> query)
            {
                _query = query;
            }

            /// <summary>
            /// Convert returns 0 for a null Id and throws OverflowException when the value does not
            /// fit, e.g. 40000 as Int16.
            /// </summary>
            public short Int16 => Convert.ToInt16(_query.Id);

            public short Short => Convert.ToInt16(_query.Id);

            public int Int32 => Convert.ToInt32(_query.Id);

            public long Int64 => Convert.ToInt64(_query.Id);

            public long Long => Convert.ToInt64(_query.Id);

            public int Int => Convert.ToInt32(_query.Id);

            public string String => _query.Id.ToString();

            /// <summary>
            /// Parses the String form, so the Id must format as a GUID.
            /// </summary>
            public Guid Guid => Guid.Parse(this.String);
        }
    }
}
