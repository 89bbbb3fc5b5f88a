using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Common.ViewModels
{
    /// <summary>
    /// An observable collection whose bulk changes raise a single notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Replaces the whole content and raises one Reset.
        /// </summary>
        public void ReplaceAll(IEnumerable<T> items)
        {
            CheckReentrancy();
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Puts the item in place of the equal one, or adds it when there is none.
        /// </summary>
        public void Update(T item)
        {
            var index = IndexOf(item);
            if (index < 0)
            {
                Add(item);
            }
            else
            {
                this[index] = item;
            }
        }

        /// <summary>
        /// Adds the item when no equal one is held; otherwise replaces the first item that the
        /// condition accepts, and leaves the collection as it is when none does.
        /// </summary>
        public void AddOrReplaceWhen(T item, Func<T, bool> condition)
        {
            if (IndexOf(item) < 0)
            {
                Add(item);
                return;
            }

            var current = this.FirstOrDefault(condition);
            if (current != null)
            {
                this[IndexOf(current)] = item;
            }
        }
    }
}
