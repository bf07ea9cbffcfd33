using System;

namespace Brirelor.Models
{
    /// <summary>
    /// Stream activity of one kind; the event argument is true while a stream is active.
    /// </summary>
    public interface IBrirelorControlStatus
    {
        bool StreamLastActivityStatus { get; }

        event EventHandler<bool> StreamActivityChanged;
    }
}
