/*
 * Keeps IOrderable items' Index values in step with their list positions. Each move first sorts
 * the list by Index so that positions follow Index order, then finds the item. It passes the
 * item's position to the list's index-based MoveTo, MoveUp, MoveDown, Move or SwapTo overload.
 * Afterwards ResetIndices renumbers every item 0, 1, 2… in the new order. An item not found in the
 * list is appended before the move.
 */
using Common.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class OrderableExtensions
    {
        public static IList<T> SortByIndex<T>(this IList<T> list) where T : IOrderable
        {
            // Sorts a copy and refills the original list, so callers keep the same instance.
            // List.Sort is not stable, so items sharing an Index may come back in any order.
            var tempList = list.ToList();
            tempList.Sort((x, y) => { return x.Index.CompareTo(y.Index); });
            list.Clear();
            list.AddRange(tempList);
            return list;
        }

        public static void ResetIndices<T>(this IList<T> list) where T : IOrderable
        {
            int index = 0;
            foreach (var item in list)
            {
                // Numbers items by their current position, so call it only once the list has its
                // final order. Duplicate or skipped Index values are overwritten.
                item.Index = index;
                index += 1;
            }
        }

        // gets a specific item from an IList<T> collection and, moves it 
        //to a specified index. Then it resets the indices of the items 
        //in the IList<T> to be sequential.
        public static void MoveTo<T>(this IList<T> list, T toMove, int targetPosition) where T : IOrderable
        {
            // Sorting first makes list positions match Index order, so targetPosition is read
            // against that order.
            list.SortByIndex();
            T o = list.FindFromList(toMove);
            list.MoveTo(list.IndexOf(o), targetPosition);
            list.ResetIndices();
        }

        public static void MoveUp<T>(this IList<T> list, T toMove) where T : IOrderable
        {
            list.SortByIndex();
            T o = list.FindFromList(toMove);
            list.MoveUp(list.IndexOf(o));
            list.ResetIndices();
        }

        public static void MoveDown<T>(this IList<T> list, T toMove) where T : IOrderable
        {
            list.SortByIndex();
            T o = list.FindFromList(toMove);
            list.MoveDown(list.IndexOf(o));
            list.ResetIndices();
        }

        public static void Move<T>(this IList<T> list, T toMove, int direction) where T : IOrderable
        {
            list.SortByIndex();
            T o = list.FindFromList(toMove);
            list.Move(list.IndexOf(o), direction);
            list.ResetIndices();
        }

        public static void SwapTo<T>(this IList<T> list, T toSwap, int targetIndex) where T : IOrderable
        {
            list.SortByIndex();
            T o = list.FindFromList(toSwap);
            list.SwapTo(list.IndexOf(o), targetIndex);
            list.ResetIndices();
        }

        //gets the object in the list with the specified index
        public static T FindByIndex<T>(this IList<T> list, int position) where T : IOrderable
        {
            // Returns the first item in list order with that Index, or default(T), which is null
            // for reference types, when no item has it.
            foreach (T i in list.Where(o => o.Index == position))
            {
                return i;
            }
            return default(T);
        }

        //finds object or adds it to the list
        private static T FindFromList<T>(this IList<T> list, T item) where T : IOrderable
        {
            foreach (T listItem in list)
            {
                // object.Equals uses the item's own equality, so an equal but different instance
                // is matched and the list's own copy is the one moved.
                if (object.Equals(listItem, item)) return listItem;
            }
            // A missing item is added at the end, so a move applied to an unknown item also
            // inserts it.
            list.Add(item);
            return item;
        }
    }
}
