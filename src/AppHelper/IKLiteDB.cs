/*
 * Declares a wrapper around a LiteDB database. It gives typed and untyped collection access, the
 * BSON mapper, file names, user version and checkpoint. It also has maintenance calls to rebuild,
 * recreate, start up and repair a collection, and the rebuild and recreate calls take an optional
 * reason and exception.
 */
using System;
using System.Runtime.CompilerServices;
using LiteDB;

namespace Brirelor.AppHelper
{
    public interface IKLiteDB: IDisposable
    {
        string DBStats();
        /// <summary>
        /// When omitted, caller receives the calling member's name through CallerMemberName.
        /// </summary>
        void TryRecreate(string reason = null, Exception exception = null, [CallerMemberName] string caller = null);
        string DBFileName { get; }
        string LogFileName { get; }
        int UserVersion { get; set; }

        BsonMapper Mapper { get; }
        ILiteCollection<T> GetCollection<T>();
        ILiteCollection<T> GetCollection<T>(string name);
        ILiteCollection<BsonDocument> GetCollection(string name);
        bool DropCollection(string name);
        void Checkpoint();
        bool CollectionExists(string name);
        bool Rebuild(string reason = null, Exception exception = null);
        void Startup();

        void RepairCollection<T>();
    }
}
