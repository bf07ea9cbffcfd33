/*
 * Event data that pairs a TestNCErrorType with a message, both fixed at construction.
 */
using System;

namespace Brirelor.TestBrirelor
{
    public class TestNCErrorArgs : EventArgs
    {
        public TestNCErrorArgs(TestNCErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public TestNCErrorType Type { get; }
        public string Message { get; }
    }
}
