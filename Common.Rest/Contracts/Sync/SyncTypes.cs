/*
 * Defines the messages that start, stop, report on and finish data sync runs, plus the query and
 * command shapes for sync status and deleting synced data. Most types are plain property bags. The
 * logic sits in two places. The completed and deleted result types keep their items in an untyped
 * collection on the base class, and a generic subclass casts them back to T. The status event
 * works out a percentage. The static ForType helpers build the generic subclass for a Type that is
 * only known at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Contracts.Commands;
using Common.Data;

namespace Common.Contracts.Sync
{
    // Start a continues sync.
    public class SyncContinuouslyCommand
    {
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan StartIn { get; set; } = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Default command options are ExceptionMustBlock on and an ExceptionRetryThreshold of 10.
        /// Each new instance gets its own options object, so changing one command's options does
        /// not affect another.
        /// </summary>
        public RestCommandSyncCommand Commands { get; set; } = new RestCommandSyncCommand()
        {
            ExceptionMustBlock = true,
            ExceptionRetryThreshold = 10
        };
        /// <summary>
        /// Default data options are Automatic and Silent on and Fresh off, again one object per
        /// instance.
        /// </summary>
        public SyncCommand Data { get; set; } = new SyncCommand()
        {
            Automatic = true,
            Fresh = false,
            Silent = true
        };
    }

    // Stop any running continues sync
    public class SyncContinuouslyStopCommand
    {
        public string Reason { get; set; }
    }

    // Occurs when a sync has halted.
    public class SyncHaltedEvent
    {
        public string Reason { get; set; }
    }

    public class SyncCommand
    {
        public bool Fresh { get; set; }
        public bool Automatic { get; set; }
        /// <summary>
        /// Silent defaults to true here, while Fresh and Automatic default to false.
        /// </summary>
        public bool Silent { get; set; } = true;
    }

    public class SyncStatus : UniqueIdentityModel<int>
    {
        public string Type { get; set; }
        public int Page { get; set; }
        public long Saved { get; set; }
        public DateTimeOffset? LastPage { get; set; }
        public DateTimeOffset? LastSync { get; set; }
    }

    public class SyncStatusQuery
    {
        public Type Type { get; set; }
    }

    public class DeleteSyncDataCommand
    {
        public Type Type { get; set; }
    }

    public class SyncStopCommand
    {
        public string Reason { get; set; }
    }

    public class SyncCompleted
    {

    }

    public class SyncTypeCompleted
    {
        public SyncTypeCompleted()
        {

        }

        /// <summary>
        /// The Saved collection is stored as given, not copied; the generic subclass passes a fresh
        /// List&lt;object&gt; here.
        /// </summary>
        public SyncTypeCompleted(Type type, DateTimeOffset started, System.Collections.ICollection saved)
        {
            Type = type;
            Saved = saved;
            Started = started;
        }

        /// <summary>
        /// Set to the current local time for the parameterless constructor; the other constructor
        /// overwrites it with the value passed in.
        /// </summary>
        public DateTimeOffset Started { get; set; } = DateTimeOffset.Now;

        public Type Type { get; set; }
        public System.Collections.ICollection Saved { get; set; }

        /// <summary>
        /// Builds a List&lt;type&gt; by converting each item with Convert.ChangeType, then creates
        /// SyncTypeCompleted&lt;type&gt; through its (started, saved) constructor, because T is
        /// only known at runtime. Items already of that type pass through unchanged; any other item
        /// must be IConvertible or ChangeType throws InvalidCastException. An empty input gives an
        /// empty typed list, and the result is returned as object.
        /// </summary>
        public static object ForType(Type type, DateTimeOffset started, System.Collections.ICollection saved)
        {
            var gType = typeof(SyncTypeCompleted<>).MakeGenericType(type);

            var ofType = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));

            foreach (var item in saved)
            {
                ofType.Add(Convert.ChangeType(item, type));
            }

            return Activator.CreateInstance(gType, new object[] { started, ofType });
        }
    }

    public class SyncTypeCompleted<T> : SyncTypeCompleted
    {
        public SyncTypeCompleted()
        {

        }

        /// <summary>
        /// Stores the items as a new List&lt;object&gt; on the base, so later changes to the passed
        /// collection are not seen.
        /// </summary>
        public SyncTypeCompleted(DateTimeOffset started, ICollection<T> saved) : base(typeof(T), started, saved.Cast<object>().ToList())
        {
        }

        /// <summary>
        /// Hides the base property and has no setter at this level. Every read builds a new
        /// List&lt;T&gt; by casting the stored items, so adding to the returned list does not
        /// change what is stored.
        /// </summary>
        public new ICollection<T> Saved
        {
            get
            {
                return base.Saved.Cast<T>().ToList();
            }
        }

        public static object ForType(DateTimeOffset started, ICollection<T> saved)
        {
            return Activator.CreateInstance(typeof(SyncTypeCompleted<>).MakeGenericType(typeof(T)), new object[] { started, saved });
        }
    }

    public class SyncTypeProgress
    {
        public Type Type { get; set; }
        public long Saved { get; set; }
        public int Page { get; set; }
    }


    public class SyncTypeDeleted
    {

        public SyncTypeDeleted(Type type, System.Collections.ICollection deleted)
        {
            Type = type;
            Deleted = deleted;
        }

        public SyncTypeDeleted()
        {
        }

        public Type Type { get; set; }
        public System.Collections.ICollection Deleted { get; set; }

        /// <summary>
        /// Works like SyncTypeCompleted.ForType without a start time: converts each item to type
        /// and creates SyncTypeDeleted&lt;type&gt; from the typed list.
        /// </summary>
        public static object ForType(Type type, System.Collections.ICollection saved)
        {
            var gType = typeof(SyncTypeDeleted<>).MakeGenericType(type);

            var ofType = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));

            foreach (var item in saved)
            {
                ofType.Add(Convert.ChangeType(item, type));
            }

            return Activator.CreateInstance(gType, new object[] { ofType });
        }
    }

    public class SyncTypeDeleted<T> : SyncTypeDeleted
    {
        public SyncTypeDeleted()
        {

        }

        public SyncTypeDeleted(ICollection<T> deleted) : base(typeof(T), deleted.Cast<object>().ToList())
        {
        }

        /// <summary>
        /// Each read casts the stored items into a new List&lt;T&gt;; edits to that list are not
        /// stored.
        /// </summary>
        public new ICollection<T> Deleted
        {
            get
            {
                return base.Deleted.Cast<T>().ToList();
            }
        }

        public static object ForType(ICollection<T> saved)
        {
            return Activator.CreateInstance(typeof(SyncTypeDeleted<>).MakeGenericType(typeof(T)), new object[] { saved });
        }
    }

    public class SyncTypeStatusEvent
    {
        public Type Type { get; set; }
        public decimal CompletedItems { get; set; }
        public decimal? TotalItems { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Completed share of the total as a percent rounded to two decimals. An unknown or
        /// non-positive total gives 0, which also avoids dividing by zero. Example: 25 of 80 items
        /// gives 25 / 80 * 100 = 31.25.
        /// </summary>
        public decimal Percentage
        {
            get
            {
                if (!TotalItems.HasValue)
                {
                    return 0M;
                }

                if (TotalItems.Value <= 0M)
                {
                    return 0M;
                }

                return Math.Round((CompletedItems / TotalItems.Value) * 100M, 2);
            }
        }
    }
}
