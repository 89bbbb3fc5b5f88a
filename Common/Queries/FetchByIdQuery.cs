/*
 * Query objects that carry a single id, with variants tagged by the type of entity wanted. The
 * generic FetchByIdQuery<TId> holds the id, and the FetchByIdQueryFor subclasses add a type
 * argument that no member uses, so the tag lives only in the type. The non-generic FetchByIdQuery
 * fixes TId to object and adds implicit conversions from common id types. For<TFor> builds the
 * tagged variant by copying the id through the Id getter.
 */
using System;

namespace Common.Queries
{    
    /// <summary>
    /// Common query to fetch an entity by its ID.
    /// </summary>
    public class FetchByIdQuery<TId>
    {
        private TId _id;

        public FetchByIdQuery(TId id) : this() => _id = id;

        public FetchByIdQuery() {}

        public virtual TId Id
        {
            get
            {
                // Only applies when TId is exactly object, as in FetchByIdQuery; a one-element array
                // then yields its sole item instead.
                if(typeof(TId) == typeof(object) && _id is Array array && array.Length == 1)
                {                    
                    return (TId)array.GetValue(0);
                }
                
                return _id;
            }
            
            set => _id = value;
        }

        public static implicit operator FetchByIdQuery<TId>(TId value) => new FetchByIdQuery<TId>(value);

        /// <summary>
        /// Returns a new object holding the value Id returned; setting Id on either query
        /// afterwards does not affect the other.
        /// </summary>
        public FetchByIdQueryFor<TId, TFor> For<TFor>() => new FetchByIdQueryFor<TId, TFor>(this);
    }

    public class FetchByIdQueryFor<TId, TOther> : FetchByIdQuery<TId>
    {
        public FetchByIdQueryFor() {}

        public FetchByIdQueryFor(TId id) : base(id)
        {
        }

        public FetchByIdQueryFor(FetchByIdQuery<TId> query) : this(query.Id)
        {
        }        

        public static implicit operator FetchByIdQueryFor<TId, TOther>(TId value)
            => new FetchByIdQueryFor<TId, TOther>(value);
    }

    /// <summary>
    /// Its For&lt;TFor&gt; hides the inherited one: called through a FetchByIdQuery reference it
    /// returns the non-generic FetchByIdQueryFor&lt;TFor&gt;, through a
    /// FetchByIdQuery&lt;object&gt; reference the generic FetchByIdQueryFor&lt;object, TFor&gt;.
    /// </summary>
    public class FetchByIdQuery : FetchByIdQuery<object>
    {
        public FetchByIdQuery() {}

        public FetchByIdQuery(object id) : base(id) {}

        public FetchByIdQueryFor<TFor> For<TFor>() => new FetchByIdQueryFor<TFor>(this);

        /// <summary>
        /// Each conversion boxes the value as the id, so FetchByIdQuery q = 5; gives an Id of boxed
        /// int 5.
        /// </summary>
        public static implicit operator FetchByIdQuery(int value) => new FetchByIdQuery(value);
        public static implicit operator FetchByIdQuery(string value) => new FetchByIdQuery(value);
        public static implicit operator FetchByIdQuery(long value) => new FetchByIdQuery(value);
        public static implicit operator FetchByIdQuery(short value) => new FetchByIdQuery(value);
        public static implicit operator FetchByIdQuery(Guid value) => new FetchByIdQuery(value);
    }

    public class FetchByIdQueryFor<TFor> : FetchByIdQuery
    {
        public FetchByIdQueryFor() {}

        public FetchByIdQueryFor(object id) : base(id)
        {
        }

        public FetchByIdQueryFor(FetchByIdQuery query) : this(query.Id)
        {
        }

        public static implicit operator FetchByIdQueryFor<TFor>(int value)
            => new FetchByIdQueryFor<TFor>(value);

        public static implicit operator FetchByIdQueryFor<TFor>(string value)
            => new FetchByIdQueryFor<TFor>(value);

        public static implicit operator FetchByIdQueryFor<TFor>(long value)
            => new FetchByIdQueryFor<TFor>(value);

        public static implicit operator FetchByIdQueryFor<TFor>(short value)
            => new FetchByIdQueryFor<TFor>(value);

        public static implicit operator FetchByIdQueryFor<TFor>(Guid value)
            => new FetchByIdQueryFor<TFor>(value);
    }
}
