// Small replacement for FullSerializer's fsResult, written for this project (not the original): success or failure with messages.
using System.Collections.Generic;

namespace FullSerializer
{
    public struct fsResult
    {
        private bool _failed;
        private List<string> _messages;

        public static readonly fsResult Success = new fsResult();

        public static fsResult Fail(string message)
        {
            return new fsResult { _failed = true, _messages = new List<string> { message } };
        }

        internal static fsResult Warn(string message)
        {
            return new fsResult { _messages = new List<string> { message } };
        }

        // Keeps both results' messages; fails if either failed.
        public static fsResult operator +(fsResult a, fsResult b)
        {
            var messages = new List<string>();
            if (a._messages != null) messages.AddRange(a._messages);
            if (b._messages != null) messages.AddRange(b._messages);
            return new fsResult { _failed = a._failed || b._failed, _messages = messages };
        }

        public bool Succeeded { get { return !_failed; } }
        public bool Failed { get { return _failed; } }

        public string FormattedMessages
        {
            get { return _messages == null ? "" : string.Join(",\n", _messages); }
        }
    }
}
