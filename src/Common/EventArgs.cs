/*
 * Defines the connection states and the event argument types passed with connection,
 * program-running and heartbeat events. Each argument object takes its values in the constructor
 * and exposes them read-only.
 */
using System;

namespace Common
{
    public enum ConnectionStates
    {
        /// <summary>
        /// Because it is 0, ConnectionFailed is also the value of a default ConnectionStates.
        /// </summary>
        ConnectionFailed = 0,
        Disconnected,
        Connected
    };

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionStates ConnectionState { get; private set; }

        public ConnectionEventArgs(ConnectionStates state)
        {
            ConnectionState = state;
        }
    }

    public class ProgramRunningEventArgs : EventArgs
    {
        public bool IsRunning { get; private set; }

        public ProgramRunningEventArgs(bool b)
        {
            IsRunning = b;
        }
    }

    public class HeathBeatEventArgs : EventArgs
    {
        public bool IsLandaliaVarOK { get; private set; }
        public bool IsCeConnectionOK { get; private set; }
        public bool IsWrConnectionOK { get; private set; }
        public bool IsProgramRunning { get; private set; }

        /// <summary>
        /// The four flags are stored in parameter order.
        /// </summary>
        public HeathBeatEventArgs(bool kukavarok, bool ceconnectionok, bool wrconnectionok, bool programrunning)
        {
            IsLandaliaVarOK = kukavarok;
            IsCeConnectionOK = ceconnectionok;
            IsWrConnectionOK = wrconnectionok;
            IsProgramRunning = programrunning;
        }
    }
}
