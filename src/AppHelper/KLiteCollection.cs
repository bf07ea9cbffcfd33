/*
 * Wraps a LiteDB collection so that every member that changes data or indexes waits on the parent
 * wrapper's update semaphore, while reads pass straight through. Each write has the same shape:
 * WaitSemaphore is called with false and the operation's name, the inner call runs in a try, and
 * the finally releases UpdateSemaphore only if the wait returned true. Read members such as Count,
 * Exists, Find, Min, Max and Query keep no state of their own and return what the inner collection
 * returns. The parent and inner collection are fixed at construction and used by every call.
 */
using LiteDB;
using Brirelor.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Implements the whole ILiteCollection&lt;T&gt; surface, so code holding the interface can be
    /// given this wrapper in place of the raw collection without changes at the call site.
    /// </summary>
    public class KLiteCollection<T> : ILiteCollection<T>
    {
        /// <summary>
        /// Supplies WaitSemaphore and UpdateSemaphore; wrappers built over the same parent all wait
        /// on and release that parent's semaphore.
        /// </summary>
        private readonly LiteDBWrapper _parent;
        /// <summary>
        /// Does all real storage work; this class adds no filtering or caching, so results and
        /// exceptions from it reach the caller unchanged.
        /// </summary>
        private readonly ILiteCollection<T> _liteCollection;
        private readonly ILogger _logger;

        /// <summary>
        /// Stores the references as given without null checks; a null parent fails only on the
        /// first write, a null collection on the first call of any kind.
        /// </summary>
        public KLiteCollection(LiteDBWrapper parent, ILiteCollection<T> liteCollection, ILogger logger)
        {
            _parent = parent;
            _liteCollection = liteCollection;
            _logger = logger;
        }

        /// <summary>
        /// Name, AutoId and EntityMapper are read from the inner collection on every access rather
        /// than copied here.
        /// </summary>
        public string Name => _liteCollection.Name;

        public BsonAutoId AutoId => _liteCollection.AutoId;

        public EntityMapper EntityMapper => _liteCollection.EntityMapper;

        /// <summary>
        /// Count and the other read members below take no semaphore, so a read can run while a
        /// write holds UpdateSemaphore; any locking they need is left to LiteDB.
        /// </summary>
        public int Count()
        {
            return _liteCollection.Count();
        }

        public int Count(BsonExpression predicate)
        {
            return _liteCollection.Count(predicate);
        }

        public int Count(string predicate, BsonDocument parameters)
        {
            return _liteCollection.Count(predicate, parameters);
        }

        public int Count(string predicate, params BsonValue[] args)
        {
            return _liteCollection.Count(predicate, args);
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return _liteCollection.Count(predicate);
        }

        public int Count(Query query)
        {
            return _liteCollection.Count(query);
        }

        /// <summary>
        /// Write pattern shared by every mutating member: if WaitSemaphore returns true and the
        /// inner Delete throws, the finally still releases once, so the semaphore count ends where
        /// it started; if it returns false, Delete still runs and nothing is released.
        /// </summary>
        public bool Delete(BsonValue id)
        {
            // The returned flag records whether a Release is owed later; the inner call goes ahead
            // whether it is true or false.
            var semaAcq = _parent.WaitSemaphore(false, "Delete");
            try
            {
                return _liteCollection.Delete(id);
            }
            finally
            {
                // Releasing only on true pairs each Release with a successful wait; releasing
                // after a failed wait would hand out a count that was never taken.
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Returns the number of documents the inner collection removed; an empty collection gives
        /// 0 and still takes and releases the semaphore.
        /// </summary>
        public int DeleteAll()
        {
            var semaAcq = _parent.WaitSemaphore(false, "DeleteAll");
            try
            {
                return _liteCollection.DeleteAll();
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// The four DeleteMany overloads differ only in how the predicate is given and all pass the
        /// same "DeleteMany" label to WaitSemaphore.
        /// </summary>
        public int DeleteMany(BsonExpression predicate)
        {
            var semaAcq = _parent.WaitSemaphore(false, "DeleteMany");
            try
            {
                return _liteCollection.DeleteMany(predicate);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public int DeleteMany(string predicate, BsonDocument parameters)
        {
            var semaAcq = _parent.WaitSemaphore(false, "DeleteMany");
            try
            {
                return _liteCollection.DeleteMany(predicate, parameters);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public int DeleteMany(string predicate, params BsonValue[] args)
        {
            var semaAcq = _parent.WaitSemaphore(false, "DeleteMany");
            try
            {
                return _liteCollection.DeleteMany(predicate, args);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public int DeleteMany(Expression<Func<T, bool>> predicate)
        {
            var semaAcq = _parent.WaitSemaphore(false, "DeleteMany");
            try
            {
                return _liteCollection.DeleteMany(predicate);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Index changes go through the same WaitSemaphore and Release pair as data writes.
        /// </summary>
        public bool DropIndex(string name)
        {
            var semaAcq = _parent.WaitSemaphore(false, "DropIndex");
            try
            {
                return _liteCollection.DropIndex(name);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// The unique flag is passed through untouched; this wrapper makes no check of its own for
        /// existing duplicate values.
        /// </summary>
        public bool EnsureIndex(string name, BsonExpression expression, bool unique = false)
        {
            var semaAcq = _parent.WaitSemaphore(false, "EnsureIndex");
            try
            {
                return _liteCollection.EnsureIndex(name, expression, unique);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public bool EnsureIndex(BsonExpression expression, bool unique = false)
        {
            var semaAcq = _parent.WaitSemaphore(false, "EnsureIndex");
            try
            {
                return _liteCollection.EnsureIndex(expression, unique);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// The generic EnsureIndex overloads hand the key selector expression to LiteDB unchanged;
        /// all four EnsureIndex forms share one label.
        /// </summary>
        public bool EnsureIndex<K>(Expression<Func<T, K>> keySelector, bool unique = false)
        {
            var semaAcq = _parent.WaitSemaphore(false, "EnsureIndex");
            try
            {
                return _liteCollection.EnsureIndex(keySelector, unique);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public bool EnsureIndex<K>(string name, Expression<Func<T, K>> keySelector, bool unique = false)
        {
            var semaAcq = _parent.WaitSemaphore(false, "EnsureIndex");
            try
            {
                return _liteCollection.EnsureIndex(name, keySelector, unique);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Exists forwards without the semaphore, like the Count overloads.
        /// </summary>
        public bool Exists(BsonExpression predicate)
        {
            return _liteCollection.Exists(predicate);
        }

        public bool Exists(string predicate, BsonDocument parameters)
        {
            return _liteCollection.Exists(predicate, parameters);
        }

        public bool Exists(string predicate, params BsonValue[] args)
        {
            return _liteCollection.Exists(predicate, args);
        }

        public bool Exists(Expression<Func<T, bool>> predicate)
        {
            return _liteCollection.Exists(predicate);
        }

        public bool Exists(Query query)
        {
            return _liteCollection.Exists(query);
        }

        /// <summary>
        /// The default skip of 0 and limit of int.MaxValue return every match; callers page by
        /// passing both.
        /// </summary>
        public IEnumerable<T> Find(BsonExpression predicate, int skip = 0, int limit = int.MaxValue)
        {
            return _liteCollection.Find(predicate, skip, limit);
        }

        public IEnumerable<T> Find(Query query, int skip = 0, int limit = int.MaxValue)
        {
            return _liteCollection.Find(query, skip, limit);
        }

        public IEnumerable<T> Find(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue)
        {
            return _liteCollection.Find(predicate, skip, limit);
        }

        /// <summary>
        /// FindAll enumerates the inner collection's documents without the semaphore.
        /// </summary>
        public IEnumerable<T> FindAll()
        {
            return _liteCollection.FindAll();
        }

        /// <summary>
        /// FindById and the FindOne overloads return whatever the inner collection returns when
        /// nothing matches; no default is substituted here.
        /// </summary>
        public T FindById(BsonValue id)
        {
            return _liteCollection.FindById(id);
        }

        public T FindOne(BsonExpression predicate)
        {
            return _liteCollection.FindOne(predicate);
        }

        public T FindOne(string predicate, BsonDocument parameters)
        {
            return _liteCollection.FindOne(predicate, parameters);
        }

        public T FindOne(BsonExpression predicate, params BsonValue[] args)
        {
            return _liteCollection.FindOne(predicate, args);
        }

        public T FindOne(Expression<Func<T, bool>> predicate)
        {
            return _liteCollection.FindOne(predicate);
        }

        public T FindOne(Query query)
        {
            return _liteCollection.FindOne(query);
        }

        /// <summary>
        /// Returns the inner collection's result directly rather than a new wrapper, so writes made
        /// through the returned collection do not go through WaitSemaphore.
        /// </summary>
        public ILiteCollection<T> Include<K>(Expression<Func<T, K>> keySelector)
        {
            return _liteCollection.Include(keySelector);
        }

        public ILiteCollection<T> Include(BsonExpression keySelector)
        {
            return _liteCollection.Include(keySelector);
        }

        /// <summary>
        /// Returns the id the inner collection reports for the new document.
        /// </summary>
        public BsonValue Insert(T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Insert");
            try
            {
                return _liteCollection.Insert(entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Insert with an explicit id returns nothing, since the caller already holds the id; a
        /// throw from the inner call still reaches the finally.
        /// </summary>
        public void Insert(BsonValue id, T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Insert");
            try
            {
                _liteCollection.Insert(id, entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// One semaphore hold covers the whole sequence, so a caller inserting many entities waits
        /// once instead of once per entity.
        /// </summary>
        public int Insert(IEnumerable<T> entities)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Insert");
            try
            {
                return _liteCollection.Insert(entities);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// batchSize, 5000 by default, goes to LiteDB unchanged; however many batches the data
        /// splits into, the semaphore is taken and released once around all of them.
        /// </summary>
        public int InsertBulk(IEnumerable<T> entities, int batchSize = 5000)
        {
            var semaAcq = _parent.WaitSemaphore(false, "InsertBulk");
            try
            {
                return _liteCollection.InsertBulk(entities, batchSize);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// LongCount overloads mirror Count with a long result and likewise skip the semaphore.
        /// </summary>
        public long LongCount()
        {
            return _liteCollection.LongCount();
        }

        public long LongCount(BsonExpression predicate)
        {
            return _liteCollection.LongCount(predicate);
        }

        public long LongCount(string predicate, BsonDocument parameters)
        {
            return _liteCollection.LongCount(predicate, parameters);
        }

        public long LongCount(string predicate, params BsonValue[] args)
        {
            return _liteCollection.LongCount(predicate, args);
        }

        public long LongCount(Expression<Func<T, bool>> predicate)
        {
            return _liteCollection.LongCount(predicate);
        }

        public long LongCount(Query query)
        {
            return _liteCollection.LongCount(query);
        }

        /// <summary>
        /// Max and Min read without the semaphore and return the inner collection's value as is.
        /// </summary>
        public BsonValue Max(BsonExpression keySelector)
        {
            return _liteCollection.Max(keySelector);
        }

        public BsonValue Max()
        {
            return _liteCollection.Max();
        }

        public K Max<K>(Expression<Func<T, K>> keySelector)
        {
            return _liteCollection.Max(keySelector);
        }

        public BsonValue Min(BsonExpression keySelector)
        {
            return _liteCollection.Min(keySelector);
        }

        public BsonValue Min()
        {
            return _liteCollection.Min();
        }

        public K Min<K>(Expression<Func<T, K>> keySelector)
        {
            return _liteCollection.Min(keySelector);
        }

        /// <summary>
        /// The queryable comes straight from the inner collection, so anything done through it
        /// skips this wrapper's semaphore.
        /// </summary>
        public ILiteQueryable<T> Query()
        {
            return _liteCollection.Query();
        }

        /// <summary>
        /// Returns the inner collection's bool for whether the entity was updated; a false result
        /// comes back after the same wait and release.
        /// </summary>
        public bool Update(T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Update");
            try
            {
                return _liteCollection.Update(entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public bool Update(BsonValue id, T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Update");
            try
            {
                return _liteCollection.Update(id, entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Updates the whole sequence under one semaphore hold and returns the inner collection's
        /// count of updated documents.
        /// </summary>
        public int Update(IEnumerable<T> entities)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Update");
            try
            {
                return _liteCollection.Update(entities);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Both UpdateMany forms apply a transform to every document the predicate matches, inside
        /// a single semaphore hold.
        /// </summary>
        public int UpdateMany(BsonExpression transform, BsonExpression predicate)
        {
            var semaAcq = _parent.WaitSemaphore(false, "UpdateMany");
            try
            {
                return _liteCollection.UpdateMany(transform, predicate);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        public int UpdateMany(Expression<Func<T, T>> extend, Expression<Func<T, bool>> predicate)
        {
            var semaAcq = _parent.WaitSemaphore(false, "UpdateMany");
            try
            {
                return _liteCollection.UpdateMany(extend, predicate);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Upsert overloads share one "Upsert" label; the inner collection decides between insert
        /// and update, and this wrapper only brackets that call.
        /// </summary>
        public bool Upsert(T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Upsert");
            try
            {
                return _liteCollection.Upsert(entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// The sequence form returns the inner collection's int result for the whole batch under
        /// one hold.
        /// </summary>
        public int Upsert(IEnumerable<T> entities)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Upsert");
            try
            {
                return _liteCollection.Upsert(entities);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// With an explicit id the entity is stored under that id by the inner collection; locking
        /// is the same as in the other Upsert forms.
        /// </summary>
        public bool Upsert(BsonValue id, T entity)
        {
            var semaAcq = _parent.WaitSemaphore(false, "Upsert");
            try
            {
                return _liteCollection.Upsert(id, entity);
            }
            finally
            {
                if (semaAcq)
                {
                    _parent.UpdateSemaphore.Release();
                }
            }
        }
    }
}
