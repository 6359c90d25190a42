/*
 * Disposable manifest with explicit begin, commit and rollback of a transaction.
 */
using System;

namespace WDManifest
{
    public interface IManifest : IDisposable
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
