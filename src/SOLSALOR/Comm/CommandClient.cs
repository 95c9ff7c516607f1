/*
 * Declares the abstract command channel that sends typed command parameters and reports responses
 * and errors. Implementations provide connecting, disconnecting and one SendCommand overload per
 * parameter type. They call onReceive or onError to raise ReceiveEvent or ErrorEvent for
 * subscribers. Responses arrive as CommandResponse or one of its subclasses, which add data for
 * particular commands.
 */
using System;
using System.Net;

namespace SOLSALOR.Comm
{
    public class ErrorEventArgs : EventArgs { }

    public abstract class CommandClient
    {
        /// <summary>
        /// The IP address of the current connection.
        /// </summary>
        public IPAddress CurrentAddress { get; protected set; }

        /// <summary>
        /// Abstract with a protected setter, so each implementation decides when the value changes.
        /// </summary>
        public abstract bool IsConnected { get; protected set; }

        public event EventHandler<CommandResponseArgs> ReceiveEvent;
        public event EventHandler<ErrorEventArgs> ErrorEvent;

        public abstract void Connect(IPAddress iPAddress, ushort port);
        /// <summary>
        /// Text that does not parse as an IP address is ignored, with no error and no event.
        /// </summary>
        public void Connect(string iPAddress, ushort port)
        {
            if (IPAddress.TryParse(iPAddress, out var ipAddress))
            {
                Connect(ipAddress, port);
            }
        }
        public abstract void Disconnect();

        public abstract void SendCommand(RobotConfig rc);
        public abstract void SendCommand(Bias b);
        public abstract void SendCommand(FTControl ft);
        public abstract void SendCommand(FTControlStop fts);
        public abstract void SendCommand(SensorFilter sf);
        public abstract void SendCommand(FTHandguide fth);
        public abstract void SendCommand(SecondaryIP si);
        public abstract void SendCommand(Wait w);
        public abstract void SendCommand(MoveInit mi);
        public abstract void SendCommand(MovePath mp);
        public abstract void SendCommand(Move m);
        public abstract void SendCommand(PathRecordingStart prs);
        public abstract void SendCommand(PathRecordingStop prs);
        public abstract void SendCommand(PathDelete pd);
        public abstract void SendCommand(PathGetList pgl);
        public abstract void SendCommand(PathStore ps);
        public abstract void SendCommand(MoveStop ms);
        public abstract void SendCommand(Limit l);
        public abstract void SendCommand(LimitStop l);

        public abstract void SendCommand(TCPConfiguration tc);

        /// <summary>
        /// Wraps the response in CommandResponseArgs and raises ReceiveEvent. Nothing happens when
        /// there are no subscribers.
        /// </summary>
        protected void onReceive(CommandResponse c)
        {
            if (ReceiveEvent != null)
            {
                ReceiveEvent(this, new CommandResponseArgs(c));
            }
        }

        /// <summary>
        /// ErrorEvent carries no details, so subscribers only learn that an error occurred.
        /// </summary>
        protected void onError()
        {
            if (ErrorEvent != null)
            {
                ErrorEvent(this, new ErrorEventArgs());
            }
        }
    }

    public class CommandResponseArgs : EventArgs
    {
        public CommandResponse CommandResponse { get; private set; }
        public CommandResponseArgs(CommandResponse c)
        {
            CommandResponse = c;
        }
    }

    /// <summary>
    /// Base of every response type; the subclasses add data for particular commands.
    /// </summary>
    public class CommandResponse
    {
        public int Result;
    }

    public class RobotConfigResponse : CommandResponse {

    }

    public class PathStoreResponse : CommandResponse {

    }

    public class PathDeleteResponse : CommandResponse
    {

    }

    public class PathRecordingStopResponse : CommandResponse
    {
        /// <summary>
        /// Starts as six zeros until it is filled in.
        /// </summary>
        public double[] FirstPoint = new double[6];
    }

    public class PathGetListResponse : CommandResponse
    {
        /// <summary>
        /// One stored path: its identifier and its first point.
        /// </summary>
        public struct PathsStruct
        {
            public int PathID;
            public double[] FirstPoint;
        }

        public PathsStruct[] Paths;
    }

    public class SecondaryIPResponse : CommandResponse
    {
    }
}
