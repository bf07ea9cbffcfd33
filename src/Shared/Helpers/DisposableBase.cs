using System;

namespace Shared.Helpers
{
    /// <summary>
    /// Base of the disposable classes: <see cref="Dispose()"/> calls <see cref="Dispose(bool)"/> once.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
