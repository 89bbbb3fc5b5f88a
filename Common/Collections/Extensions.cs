using Common.Data;
using Common.Queries;
using LinqKit;
using LinqKit.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Collections
{
    /// <summary>
    /// List and sequence helpers. Methods taking IEnumerable usually copy it with ToList first, so
    /// the source is enumerated once and later changes to it don't affect that call.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Returns the item just before item, or default(T) when item is first or absent; a default
        /// result can't be told apart from a stored default element.
        /// </summary>
        public static T GetBefore<T>(this IList<T> items, T item)
        {
            IList<T> list = items;
            int thisIndex = list.IndexOf(item);
            if (thisIndex <= 0)
            {
                return default(T);
            }
            if (thisIndex > list.Count - 1)
            {
                return default(T);
            }
            return list[thisIndex - 1];
        }

        /// <summary>
        /// Returns the item just after item, or default(T) when item is last, absent or the list is
        /// empty.
        /// </summary>
        public static T GetAfter<T>(this IList<T> items, T item)
        {
            List<T> list = items.ToList();
            int thisIndex = list.IndexOf(item);
            if (thisIndex < 0)
            {
                return default(T);
            }
            if (thisIndex >= list.Count - 1)
            {
                return default(T);
            }
            return list[thisIndex + 1];
        }

        /// <summary>
        /// Largest index of the given list.
        /// <remarks>Zero-Index based.</remarks>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static int MaxIndex<T>(this ICollection<T> list)
        {
            // An empty collection gives -1, which makes IndexExists reject every index.
            return list.Count - 1;
        }

        /// <summary>
        /// Largest index of the given list.
        /// <remarks>Zero-Index based.</remarks>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static int CountIndex<T>(this ICollection<T> list)
        {
            // Same value as MaxIndex: one less than Count, e.g. 3 items give 2.
            return list.MaxIndex();
        }

        /// <summary>
        /// Tests whether the provided index is within the bounds of this list.
        /// <remarks>Zero-Index based.</remarks>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool HasIndex<T>(this ICollection<T> list, int index)
        {
            return list.IndexExists(index);
        }

        /// <summary>
        /// Tests whether the provided index is within the bounds of this list.
        /// <remarks>Zero-Index based.</remarks>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IndexExists<T>(this ICollection<T> list, int index)
        {
            // The valid range is 0 to Count - 1.
            return (index >= 0 && index <= list.MaxIndex());
        }

        /// <summary>
        /// Replaces an object with another, preserving its index except for when the instance being replaced is the last.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="toRemove"></param>
        /// <param name="toInsert"></param>
        public static void Replace<T>(this IList<T> list, T toRemove, T toInsert)
        {
            // toRemove is expected to be in the list; with index -1 an empty list gets toInsert
            // appended and a non-empty list throws at Insert.
            var index = list.IndexOf(toRemove);
            // Read before Remove, because removal shortens the list by one.
            bool isLast = list.MaxIndex() == index;
            // IndexOf and Remove both act on the first equal element, so the new item takes that
            // occurrence's place.
            list.Remove(toRemove);

            if (isLast)
            {
                list.Add(toInsert);
            }
            else
            {
                list.Insert(index, toInsert);
            }
        }

        /// <summary>
        /// Every element goes through ChangeToType&lt;T&gt; right away, so conversion errors
        /// surface here rather than on later reads.
        /// </summary>
        public static IList<T> ToGenericList<T>(this IEnumerable list)
        {
            return
                list.Cast<object>()
                    .Select(item => item.ChangeToType<T>())
                    .ToList();
        }

        /// <summary>
        /// Returns a generic list; unsafe.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IList<T> ToGenericList<T>(this IList list)
        {
            // The cast selects the IEnumerable overload; without it this call would bind back to
            // this method.
            return ((IEnumerable)list).ToGenericList<T>();
        }

        /// <summary>
        /// Returns a generic list; unsafe.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IList<object> ToGenericList(this IList list)
        {
            return list.ToGenericList<object>();
        }

        public static T FirstOrDefault<T>(this IList<T> list)
        {
            // IList<T> is more specific than IEnumerable<T>, so calls on list variables bind here
            // instead of to the LINQ FirstOrDefault.
            return list.FirstOrDefault(default(T));
        }

        public static T FirstOrDefault<T>(this IList<T> list, T defaultValue)
        {
            // An empty list returns defaultValue; a list whose first element is null returns that
            // null.
            if (list.Count > 0)
            {
                return list[0];
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns whether two lists contain precisely the same contents in the same order.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="otherlist"></param>
        /// <returns></returns>
        public static bool HasEqualContentsTo<T>(this IEnumerable<T> list, IEnumerable<T> otherlist)
        {
            // Both sides are materialized once, so Count and the indexer don't re-enumerate lazy
            // sequences.
            List<T> first = list.ToList();
            List<T> other = otherlist.ToList();
            if (first.Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < first.Count; i++)
            {
                // object.Equals treats two nulls as equal and otherwise uses the element's own
                // Equals. Order matters: [1,2] against [2,1] gives false.
                if (!object.Equals(first[i], other[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static void ForEach<T>(this IEnumerable<T> list, params Action<T>[] actions)
        {
            // The items are copied first, so the actions may change the source. Each item passes
            // through every action, in order, before the next item starts.
            list.ToList()
                .ForEach(obj =>
                {
                    foreach (Action<T> act in actions)
                    {
                        act(obj);
                    }
                });
        }

        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static void SwapTo<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            // Both indexes must exist or the list's indexer throws. Equal indexes leave the list
            // unchanged.
            T tmp = list[oldIndex];
            list[oldIndex] = list[newIndex];
            list[newIndex] = tmp;
        }

        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static void MoveTo<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            // Rebuilds the list from a copy: the item at oldIndex is taken out and reinserted so
            // it ends up at newIndex of the result. Example: [a,b,c,d] with MoveTo(0, 2) gives
            // [b,c,a,d].
            List<T> items = list.ToList();
            // Clear runs after the copy, so the copy still holds every original element.
            list.Clear();
            T item = items[oldIndex];
            items.RemoveAt(oldIndex);
            int index = 0;
            foreach (T thing in items)
            {
                if (index == newIndex)
                {
                    list.Add(item);
                    // Counts the slot taken by the inserted item so later positions match the
                    // final list.
                    index++;
                }
                list.Add(thing);
                index++;
            }
            // When newIndex is the last slot, past it or negative, the loop never inserts the
            // item, so it is appended here. The count is checked, since an equal item may be there.
            if (list.Count == items.Count)
            {
                list.Add(item);
            }
        }

        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static void MoveUp<T>(this IList<T> list, int index)
        {
            // The first item can't move up, and a negative index is ignored.
            if (index <= 0)
            {
                return;
            }
            list.MoveTo(index, index - 1);
        }

        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static void MoveDown<T>(this IList<T> list, int index)
        {
            // The last item can't move down.
            if (index >= list.Count - 1)
            {
                return;
            }
            list.MoveTo(index, index + 1);
        }

        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static void Move<T>(this IList<T> list, int index, int direction)
        {
            // No bounds check: a target past the end or below zero puts the item last. Example:
            // [a,b,c,d] with Move(2, -1) gives [a,c,b,d].
            list.MoveTo(index, index + direction);
        }
        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static bool IsLast<T>(this IList<T> list, T check)
        {
            // An empty list yields default(T), so a default check value against an empty list
            // returns true.
            T last = list.LastOrDefault();
            return object.Equals(check, last);
        }
        /// <remarks>
        /// Zero-Index based.
        /// </remarks>
        public static bool IsFirst<T>(this IList<T> list, T check)
            where T : IOrderable
        {
            // Binds to the IList FirstOrDefault above; an empty list and a default check value
            // also compare as true.
            T first = list.FirstOrDefault();
            return object.Equals(check, first);
        }

        public static T GetPreviousItem<T>(this IEnumerable<T> items, T item)
        {
            List<T> list = items.ToList();
            int thisIndex = list.IndexOf(item);
            // GetAtIndex handles the bounds, so the first item gets default(T) as its previous
            // item.
            return list.GetAtIndex(thisIndex - 1);
        }

        public static T GetNextItem<T>(this IEnumerable<T> items, T item)
        {
            List<T> list = items.ToList();
            int thisIndex = list.IndexOf(item);
            // The last item gets default(T), since GetAtIndex rejects index Count; so does an item
            // not in the sequence.
            return thisIndex < 0 ? default(T) : list.GetAtIndex(thisIndex + 1);
        }

        public static T GetAtIndex<T>(this IEnumerable<T> items, int index)
        {
            List<T> result = items.ToList();
            // Out of range returns default(T) instead of throwing; the whole sequence is copied
            // even to read one element.
            if (index < 0 || index > result.Count - 1)
            {
                return default(T);
            }
            else
            {
                return result[index];
            }
        }

        public static T LeastCommon<T>(this IEnumerable<T> items)
        {
            // GroupBy keeps first-seen order and OrderByDescending is stable, so a tie goes to the
            // least frequent value seen last. Example: [a,b,b,c] gives c. Empty input gives
            // default(T).
            return items.GroupBy(i => i)
                .OrderByDescending(grp => grp.Count())
                        .Select(grp => grp.Key).LastOrDefault();
        }

        public static T MostCommon<T>(this IEnumerable<T> items)
        {
            // A tie goes to the value seen first. Example: [a,a,b,b] gives a. Empty input gives
            // default(T).
            return items.GroupBy(i => i)
                .OrderByDescending(grp => grp.Count())
                        .Select(grp => grp.Key).FirstOrDefault();
        }

        /// <summary>
        /// Walks the items breadth-first, passing each item together with its parent.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="onItem"></param>
        public static void Recurse<T>(
            this IEnumerable<T> items,
            Func<KeyValuePair<T, T>, IEnumerable<T>> onItem) where T : class
        {
            // Root items are queued with a null parent, which is why T must be a class.
            var itemQueue = new Queue<KeyValuePair<T, T>>(
                from item in items
                select new KeyValuePair<T, T>(null, item));

            while (itemQueue.Any())
            {
                KeyValuePair<T, T> keyValuePair = itemQueue.Dequeue();
                // onItem returns the children to visit next, and null means none. Items are
                // handled breadth-first. Nothing records visited items, so a child leading back to
                // an ancestor is queued again and the walk never ends.
                IEnumerable<T> children = onItem(keyValuePair);
                if (children != null)
                {
                    foreach (T child in children)
                    {
                        itemQueue.Enqueue(new KeyValuePair<T, T>(keyValuePair.Value, child));
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the source directly without a copy, so changing a List during the walk throws
        /// InvalidOperationException. A call with a single action binds here rather than to the
        /// params overload.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> eachItem)
        {
            foreach (T item in items)
            {
                eachItem(item);
            }
        }

        /// <summary>
        /// Assumes values are unique.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="find"></param>
        /// <param name="descending"></param>
        /// <returns></returns>
        public static int RankOf(this IEnumerable<double> array, double find, bool descending = true)
        {
            // Duplicates are collapsed before ranking, so equal values share a rank and the next
            // distinct value takes the following one. Example: [5,3,3,1] descending, find 1: keys
            // 5,3,1, rank 3.
            double[] values = array.ToArray();
            SortedList<double, object> sorted = new SortedList<double, object>();
            for (int i = 0; i < values.Length; i++)
            {
                if (!sorted.ContainsKey(values[i]))
                {
                    sorted.Add(values[i], null);
                }
            }

            List<double> keys = sorted.Keys.ToList();
            if (descending)
            {
                // SortedList keeps keys ascending; reversing gives the largest value rank 1.
                keys.Reverse();
            }

            if (!keys.Contains(find))
            {
                // A value not in the input gives -1; real ranks start at 1.
                return -1;
            }

            return keys.IndexOf(find) + 1;
        }

        /// <summary>
        /// Assumes values are unique.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="find"></param>
        /// <param name="descending"></param>
        /// <returns></returns>
        public static int RankOf(this IEnumerable<int> array, int find, bool descending = true)
        {
            // Same ranking rules as the double overload.
            int[] values = array.ToArray();
            SortedList<int, object> sorted = new SortedList<int, object>();
            for (int i = 0; i < values.Length; i++)
            {
                if (!sorted.ContainsKey(values[i]))
                {
                    sorted.Add(values[i], null);
                }
            }

            List<int> keys = sorted.Keys.ToList();
            if (descending)
            {
                keys.Reverse();
            }

            if (!keys.Contains(find))
            {
                return -1;
            }

            return keys.IndexOf(find) + 1;
        }

        /// <summary>
        /// Assumes values are unique.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="find"></param>
        /// <param name="descending"></param>
        /// <returns></returns>
        public static int RankOf(this IEnumerable<decimal> array, decimal find, bool descending = true)
        {
            // Same ranking rules as the double overload.
            decimal[] values = array.ToArray();
            SortedList<decimal, object> sorted = new SortedList<decimal, object>();
            for (int i = 0; i < values.Length; i++)
            {
                if (!sorted.ContainsKey(values[i]))
                {
                    sorted.Add(values[i], null);
                }
            }

            List<decimal> keys = sorted.Keys.ToList();
            if (descending)
            {
                keys.Reverse();
            }

            if (!keys.Contains(find))
            {
                return -1;
            }

            return keys.IndexOf(find) + 1;
        }

        public static async Task ForEachAsync<T>(this IEnumerable<T> list, Func<T, Task> each)
        {
            foreach (var item in list)
            {
                // Each call is awaited before the next starts, so items run one at a time in
                // order, and an exception stops the remaining items.
                await each(item);
            }
        }

        /// <summary>
        /// Adds a set of items into an existing collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="items"></param>
        public static void AddRange<T>(this IList<T> collection, IEnumerable<T> items)
        {
            // A null items argument is ignored. For a variable typed List<T>, the instance
            // AddRange is chosen over this method.
            if (items != null)
            {
                items.ForEach(collection.Add);
            }
        }

        public static bool AnyAndNotNull<T>(this IEnumerable<T> collection, Func<T, bool> criteria = null)
        {
            // A null collection counts as having no items; with criteria, only matching items
            // count.
            if (collection == null)
            {
                return false;
            }
            else if (criteria == null)
            {
                return collection.Any();
            }
            else
            {
                return collection.Any(criteria);
            }
        }

        /// <summary>
        /// Whether a collection is null or contains no items.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static bool NullOrEmpty<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return true;
            }

            // Any reads at most one element, but a lazy source still starts its enumeration.
            return !collection.Any();
        }

        /// <summary>
        /// Replaces a <c>null</c> collection with an empty but non-<c>null</c> collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                // A fresh empty array is returned on each call.
                return new T[] { };
            }

            return collection;
        }

        /// <summary>
        /// Gets a model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="id">The unique Identifier of the model being fetched.</param>
        /// <returns></returns>
        public static T GetById<T>(this IEnumerable<T> source, object id)
            where T : class, IIdentityModel
        {
            // A null id gives null without reading the source.
            if (id == null)
            {
                return null;
            }

            if (id is string)
            {
                // A string id is compared with each Id's text, so "42" finds an item whose Id
                // prints as 42.
                return source.AsQueryable().FirstOrDefault(x => x.Id.ToString() == id.ToString());
            }
            else
            {
                return source.AsQueryable().FirstOrDefault(x => object.Equals(x.Id, id));
            }
        }

        /// <summary>
        /// Gets a projected model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="id">The unique Identifier of the model being fetched.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetById<TSource, TDestination>(this IEnumerable<TSource> source, object id,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IIdentityModel
        {
            // default(TDestination) is null for reference projections.
            if (id == null)
            {
                return default(TDestination);
            }

            if (id is string)
            {
                // The projection is applied only to the first match.
                return source.AsQueryable().Where(x => x.Id.ToString() == id.ToString()).Select(projection).FirstOrDefault();
            }
            else
            {
                return source.AsQueryable().Where(x => object.Equals(x.Id, id)).Select(projection).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets a model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="identifier">The unique Identifier of the model being fetched.</param>
        /// <returns></returns>
        public static T GetByIdentifier<T>(this IEnumerable<T> source, object identifier)
            where T : class, IUniqueIdentityModel
        {
            if (identifier == null)
            {
                return null;
            }

            // Only text accepted by IsGuid is matched against Identifier; anything else, numbers
            // included, falls back to the Id lookup.
            if (identifier.ToString().IsGuid())
            {
                var guid = Guid.Parse(identifier.ToString());
                return source.AsQueryable().FirstOrDefault(x => x.Identifier == guid);
            }
            else
            {
                return source.GetById(identifier);
            }
        }

        /// <summary>
        /// Gets a projected model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="identifier">The unique Identifier of the model being fetched.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetByIdentifier<TSource, TDestination>(this IEnumerable<TSource> source, object identifier,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IUniqueIdentityModel
        {
            if (identifier == null)
            {
                return default(TDestination);
            }

            if (identifier.ToString().IsGuid())
            {
                var guid = Guid.Parse(identifier.ToString());
                // AsExpandable lets LinqKit expand Invoke calls inside projection before the query
                // runs.
                return source.AsQueryable().AsExpandable().Where(x => x.Identifier == guid).Select(projection).FirstOrDefault();
            }
            else
            {
                return source.GetById(identifier, projection);
            }
        }

        /// <summary>
        /// Gets a model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="query">The query to use when fetching the model.</param>
        /// <returns></returns>
        public static T GetById<T>(this IEnumerable<T> source, FetchByIdQuery query)
            where T : class, IIdentityModel
        {
            // query.Id follows the same null and string rules as the object overload.
            return source.GetById(query.Id);
        }

        /// <summary>
        /// Gets a projected model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="query">The query to use when fetching the model.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetById<TSource, TDestination>(this IEnumerable<TSource> source, FetchByIdQuery query,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IIdentityModel
        {
            return source.GetById(query.Id, projection);
        }

        /// <summary>
        /// Gets a model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="query">The query to use when fetching the model.</param>
        /// <returns></returns>
        public static T GetByIdentifier<T>(this IEnumerable<T> source, FetchByIdQuery query)
            where T : class, IUniqueIdentityModel
        {
            // The cast to object selects the object overload rather than this one.
            if (FetchByIdQueryExtensions.As<object>(query).String.IsGuid())
            {
                return source.GetByIdentifier((object)FetchByIdQueryExtensions.As<object>(query).Guid);
            }
            return source.GetById(query.Id);
        }

        /// <summary>
        /// Gets a projected model from a collection based on its unique Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="query">The query to use when fetching the model.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetByIdentifier<TSource, TDestination>(this IEnumerable<TSource> source, FetchByIdQuery query,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IUniqueIdentityModel
        {
            if (FetchByIdQueryExtensions.As<object>(query).String.IsGuid())
            {
                // The cast to object selects the object overload rather than this one.
                return source.GetByIdentifier((object)FetchByIdQueryExtensions.As<object>(query).Guid, projection);
            }
            return source.GetById(query.Id, projection);
        }

        /// <summary>
        /// Gets a model from a collection based on its Id or Identifier/
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="model">The model whose Id or Identifier to use when fetching from the collection.</param>
        /// <returns></returns>
        public static T GetByModel<T>(this IEnumerable<T> source, IUniqueIdentityModel model)
            where T : class, IUniqueIdentityModel, new()
        {
            // An Id equal to that of a newly constructed T counts as unset, and the lookup uses
            // Identifier instead.
            if (model.Id != new T().Id)
            {
                return source.GetById(model.Id);
            }
            else
            {
                // Relies on a conversion to FetchByIdQuery defined on that type.
                return source.GetByIdentifier((FetchByIdQuery)model.Identifier);
            }
        }

        /// <summary>
        /// Gets a projected model from a collection based on its Id or Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="model">The model whose Id or Identifier to use when fetching from the collection.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetByModel<TSource, TDestination>(this IEnumerable<TSource> source,
            IUniqueIdentityModel model,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IUniqueIdentityModel, new()
        {
            // An Id equal to that of a newly constructed TSource counts as unset, and the lookup
            // uses Identifier instead.
            if (model.Id != new TSource().Id)
            {
                return source.GetById(model.Id, projection);
            }
            else
            {
                return source.GetByIdentifier((FetchByIdQuery)model.Identifier, projection);
            }
        }

        /// <summary>
        /// Gets a model from a collection based on its Id or Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="model">The model whose Id or Identifier to use when fetching from the collection.</param>
        /// <returns></returns>
        public static T GetByModel<T>(this IEnumerable<T> source, IIdentityModel model)
            where T : class, IIdentityModel
        {
            return source.GetById(model.Id);
        }

        /// <summary>
        /// Gets a projected model from a collection based on its Id or Identifier.
        /// Can return <c>null</c>.
        /// </summary>
        /// <typeparam name="TSource">The type of the model in the source collection.</typeparam>
        /// <typeparam name="TDestination">The type of the projected model.</typeparam>
        /// <param name="source">The source collection of models.</param>
        /// <param name="model">The model whose Id or Identifier to use when fetching from the collection.</param>
        /// <param name="projection">A mapping between the source and destination of the result.</param>
        /// <returns></returns>
        public static TDestination GetByModel<TSource, TDestination>(this IEnumerable<TSource> source,
            IIdentityModel model,
            System.Linq.Expressions.Expression<Func<TSource, TDestination>> projection)
            where TSource : class, IIdentityModel
        {
            return source.GetById(model.Id, projection);
        }

        public static IEnumerable<TOutput> ConvertAll<T, TOutput>(this IEnumerable<T> list, Converter<T, TOutput> converter)
        {
            // Runs the converter on every item right away and returns a List.
            return list.ToList().ConvertAll(converter);
        }
    }
}
