using System;
using System.Threading;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// A named mutex held for a using block and released when the block ends, when this instance
    /// was the one to create it. Mono keeps an owned named mutex alive after Dispose until its
    /// thread ends, so a mutex that is only disposed stays taken for a pool thread's whole life.
    /// </summary>
    internal sealed class NamedMutex : IDisposable
    {
        #region Private Members

        private readonly Mutex Mutex;
        private readonly bool Owned;

        #endregion

        #region Constructors

        public NamedMutex(string name, out bool createdNew)
        {
            Mutex = new Mutex(true, name, out createdNew);
            Owned = createdNew;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (Owned)
            {
                Mutex.ReleaseMutex();
            }
            Mutex.Dispose();
        }

        #endregion
    }
}
