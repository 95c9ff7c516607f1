using System;

namespace Common
{
    /// <summary>
    /// Provides the message to the ReceiveMessage event via its class member Message
    /// </summary>
    public class ReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so subscribers cannot change the message they receive.
        /// </summary>
        public string Message { get; private set; }
        public ReceiveEventArgs(string m)
        {
            this.Message = m;
        }
    }
}
