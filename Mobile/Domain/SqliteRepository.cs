/*
 * Keeps every entity of one model type in that type's own SQLite file, as JSON rows keyed by
 * Identifier. A copy of the same entities is kept in memory. The list is loaded from the file on
 * first use. After that, each add and remove writes the file and updates the list, and queries run
 * only against the list. The connection object also serves as the lock for both the file and the
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Contracts.Data;
using Common.Data;
using Newtonsoft.Json;
using SQLite;

namespace Mobile.Domain
{
    /// <summary>
    /// Keeps one model type in its own SQLite file in the app's local storage, each entity as JSON
    /// under its Identifier. Adding an entity with a stored Identifier replaces it; removing null
    /// removes all. The entities are read once and then served from memory.
    /// </summary>
    public class SqliteRepository<T> : IRepository<T>, IWarmupRepository
        where T : class, IUniqueIdentityModel
    {
        private readonly SQLiteConnection _connection;
        private List<T> _items;

        public SqliteRepository()
        {
            // One file per model type name: a model Foo is stored in Foo.sqlite under the app data
            // directory.
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, $"{typeof(T).Name}.sqlite");
            _connection = new SQLiteConnection(path);
            _connection.Execute("CREATE TABLE IF NOT EXISTS Entities (Identifier TEXT PRIMARY KEY, Json TEXT NOT NULL)");
        }

        private List<T> Items
        {
            get
            {
                // The same lock guards the connection and the list, so a write to the database and
                // its list update are never seen halfway.
                lock (_connection)
                {
                    // Loads only once. Later changes reach the list through Add and Remove, not by
                    // reading the file again.
                    return _items ?? (_items = _connection.QueryScalars<string>("SELECT Json FROM Entities")
                                                          .Select(JsonConvert.DeserializeObject<T>)
                                                          .ToList());
                }
            }
        }

        public Task EnsureWarmupAsync()
        {
            // Reading Items forces the one-time load, so later calls do not pay for it.
            return Task.FromResult(Items);
        }

        public void Add(params T[] entities)
        {
            lock (_connection)
            {
                foreach (var entity in entities)
                {
                    // The key is Identifier's string form. INSERT OR REPLACE overwrites a row with
                    // the same key.
                    _connection.Execute("INSERT OR REPLACE INTO Entities (Identifier, Json) VALUES (?, ?)", entity.Identifier.ToString(), JsonConvert.SerializeObject(entity));
                    // The old copy is removed before adding, so the list keeps one entity per
                    // Identifier. Adding id 1 twice leaves one item, the later one, at the end of
                    // the list.
                    Items.RemoveAll(x => x.Identifier == entity.Identifier);
                    Items.Add(entity);
                }
            }
        }

        public Task AddAsync(params T[] entities)
        {
            Add(entities);
            return Task.CompletedTask;
        }

        public void Remove(params T[] entities)
        {
            lock (_connection)
            {
                // Only an explicit null removes everything. Remove() with no arguments passes an
                // empty array and removes nothing.
                if (entities == null)
                {
                    _connection.Execute("DELETE FROM Entities");
                    Items.Clear();
                    return;
                }

                foreach (var entity in entities)
                {
                    _connection.Execute("DELETE FROM Entities WHERE Identifier = ?", entity.Identifier.ToString());
                    Items.RemoveAll(x => x.Identifier == entity.Identifier);
                }
            }
        }

        public Task RemoveAsync(params T[] entities)
        {
            Remove(entities);
            return Task.CompletedTask;
        }

        public IEnumerable<T> GetList(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            // A null criteria returns every entity.
            return GetProjectedList(criteria ?? (x => x));
        }

        public Task<IEnumerable<T>> GetListAsync(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            return Task.FromResult(GetList(criteria));
        }

        public IEnumerable<TProjection> GetProjectedList<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria)
        {
            lock (_connection)
            {
                // The criteria runs on a copy of the list and its result is materialized inside
                // the lock. The returned list does not change with later adds or removes.
                return criteria(Items.ToList().AsQueryable()).ToList();
            }
        }

        public Task<IEnumerable<TProjection>> GetProjectedListAsync<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria)
        {
            return Task.FromResult(GetProjectedList(criteria));
        }
    }
}
