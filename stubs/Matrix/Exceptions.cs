// Replaces MatriX's stream exceptions (Matrix.Exceptions.Stream; the MatriX XMPP library is not served).
using System;

namespace Matrix.Exceptions.Stream
{
    /// <summary>The server ended the stream with &lt;stream:error/&gt;; Condition is its error element's name.</summary>
    public class StreamErrorException : Exception
    {
        public StreamErrorException(string condition, string text)
            : base("stream error: " + condition + (string.IsNullOrEmpty(text) ? "" : " (" + text + ")"))
        {
            Condition = condition;
        }

        public string Condition { get; }
    }
}
