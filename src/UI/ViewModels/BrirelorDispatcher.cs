/*
 * Wraps a WPF Dispatcher so callers can queue a callback onto its thread and return without
 * waiting for it to run.
 */
using System;
using System.Windows.Threading;

namespace Brirelor.UI.ViewModels
{
    class BrirelorDispatcher : IBrirelorDispatcher
    {
        private readonly Dispatcher _dispatcher;
        public BrirelorDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void InvokeAsync(Action callback)
        {
            _ = _dispatcher.InvokeAsync(callback);
        }
    }
}
