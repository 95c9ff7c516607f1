/*
 * Turns each typed command into one XML-RPC call on the box and passes the outcome to onReceive as
 * a CommandResponse or one of its subtypes. Connect only probes the TCP port and stores the URL;
 * it keeps no connection open, so IsConnected holds that probe's result until Disconnect runs or a
 * call fails to connect. Each SendCommand hands call a lambda. call makes a fresh proxy, sets its
 * URL and timeout, runs the lambda, and on any exception raises onError and then onReceive(null).
 * Connect must come first, so that _url holds the box's address.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CookComputing.XmlRpc;
using SOLSALOR.Comm;

namespace SOLSALOR.XMLRPC
{
    /// <summary>
    /// Sends each command to the box as one XML-RPC call and raises its response. Every call makes
    /// its own proxy, so calls from several threads share no proxy state.
    /// </summary>
    public class XMLRPCClient : CommandClient
    {
        /// <summary>
        /// Bound on a call whose parameter has a timeout; Wait and Move have none.
        /// </summary>
        private const int CALL_TIMEOUT_MS = 5000;
        private static readonly TimeSpan CONNECTION_TIMEOUT = TimeSpan.FromSeconds(2.0);

        /// <summary>
        /// Written by Connect and read by call, which may run on other threads; volatile makes the
        /// new URL visible there without a lock.
        /// </summary>
        private volatile string _url;
        private volatile bool _isConnected;

        public override bool IsConnected
        {
            get { return _isConnected; }
            protected set { _isConnected = value; }
        }

        /// <summary>
        /// Connected when a TCP connection to the address and port opens within 2 s.
        /// </summary>
        public override void Connect(IPAddress iPAddress, ushort port)
        {
            CurrentAddress = iPAddress;
            _url = $"http://{iPAddress}:{port}/RPC2";

            using (var client = new TcpClient())
            {
                try
                {
                    // WaitOne returns after 2 s even if the connect is still pending, and its
                    // result is ignored. The outcome is read from client.Connected below. An
                    // exception from BeginConnect is swallowed, so an unreachable address only
                    // leaves IsConnected false.
                    client.BeginConnect(iPAddress, port, null, null).AsyncWaitHandle.WaitOne(CONNECTION_TIMEOUT);
                }
                catch (Exception) { }

                // The using block then disposes the client, which closes the probe socket at once,
                // so the calls that follow never reuse it.
                IsConnected = client.Connected;
            }
        }

        public override void Disconnect()
        {
            // Only the flag changes, because Connect leaves no socket open to close.
            IsConnected = false;
        }

        /// <summary>
        /// A failed call raises onError and then a null response. One that cannot reach the box also
        /// clears IsConnected, so the connection loop connects again.
        /// </summary>
        private void call(ICommandParameter parameter, Func<IXmlRpcFunctions, CommandResponse> function)
        {
            CommandResponse response;
            try
            {
                var proxy = XmlRpcProxyGen.Create<IXmlRpcFunctions>();
                proxy.Url = _url;
                // With -1 the HTTP request has no time limit, so such a call blocks the calling
                // thread until the box answers.
                proxy.Timeout = parameter.HasTimeout ? CALL_TIMEOUT_MS : -1;
                // The lambda both makes the remote call and builds the response object. An
                // exception while mapping the reply therefore lands in the same catch as a network
                // failure.
                response = function(proxy);
            }
            catch (Exception e)
            {
                // Only a refused or unreachable connection clears IsConnected. A timeout, a fault
                // or a mapping error leaves it set.
                if ((e as WebException)?.Status == WebExceptionStatus.ConnectFailure)
                {
                    IsConnected = false;
                }

                onError();
                // Every call ends in exactly one onReceive, whether it succeeded or failed, and a
                // failure also gets onError first.
                onReceive(null);
                return;
            }

            onReceive(response);
        }

        public override void SendCommand(RobotConfig rc)
        {
            call(rc, p => new RobotConfigResponse { Result = p.RobotConfiguration(rc.MaxRotSpeed, rc.MaxTransSpeed, rc.SensorCycle, rc.RobotCycle, rc.MaxTransAcc, rc.MaxRotAcc) });
        }

        public override void SendCommand(Bias b)
        {
            call(b, p => new CommandResponse { Result = p.Bias(b.Enable) });
        }

        public override void SendCommand(FTControl ft)
        {
            call(ft, p => new CommandResponse { Result = p.FTControl(ft.ForceTorque, ft.EnabledAxes, ft.FrameType, ft.FrameModifier, ft.ProportionalGain, ft.IntegralGain, ft.DerivativeGain) });
        }

        public override void SendCommand(FTControlStop fts)
        {
            call(fts, p => new CommandResponse { Result = p.FTControlStop() });
        }

        public override void SendCommand(SensorFilter sf)
        {
            call(sf, p => new CommandResponse { Result = p.SensorFilter(sf.Filter) });
        }

        public override void SendCommand(FTHandguide fth)
        {
            call(fth, p => new CommandResponse { Result = p.Handguide(fth.EnabledAxes, fth.ThresholdF, fth.ThresholdT, fth.SaturationV, fth.SaturationW, fth.ProportionalGain, fth.IntegralGain, fth.DerivativeGain) });
        }

        public override void SendCommand(SecondaryIP si)
        {
            call(si, p => new SecondaryIPResponse { Result = p.SetSecondaryIP(si.IP.ToString(), si.Netmask.ToString()) });
        }

        public override void SendCommand(Wait w)
        {
            call(w, p => new CommandResponse { Result = p.Wait(w.Timeout) });
        }

        public override void SendCommand(MoveInit mi)
        {
            call(mi, p => new CommandResponse { Result = p.MoveInit(mi.Speed, mi.Acceleration, mi.FrameID, mi.Frame) });
        }

        public override void SendCommand(MovePath mp)
        {
            call(mp, p => new CommandResponse { Result = p.MoveAddPath(mp.PathID) });
        }

        public override void SendCommand(Move m)
        {
            call(m, p => new CommandResponse { Result = p.MoveStart() });
        }

        public override void SendCommand(PathRecordingStart prs)
        {
            call(prs, p => new CommandResponse { Result = p.PathRecordStart() });
        }

        public override void SendCommand(PathRecordingStop prs)
        {
            call(prs, p =>
            {
                var stop = p.PathRecordStop();
                // The box answers with a flag rather than a code. A true anyRecorded becomes
                // Result 0 and a false one becomes -1, and startPose is passed on as FirstPoint
                // either way.
                return new PathRecordingStopResponse { Result = stop.anyRecorded ? 0 : -1, FirstPoint = stop.startPose };
            });
        }

        public override void SendCommand(PathDelete pd)
        {
            call(pd, p => new PathDeleteResponse { Result = p.PathDelete(pd.PathID) });
        }

        public override void SendCommand(PathGetList pgl)
        {
            call(pgl, p =>
            {
                var list = p.PathGetList();
                // The two arrays are paired by index, so ids [1000, 1001] with points [p0, p1]
                // give two entries. If first_points is shorter, an IndexOutOfRangeException is
                // thrown. The ToArray below runs the Select inside call's try, so that exception
                // is reported through onError.
                var paths = list.path_ids.Select((id, i) => new PathGetListResponse.PathsStruct { PathID = id, FirstPoint = list.first_points[i] });
                return new PathGetListResponse { Result = 0, Paths = paths.ToArray() };
            });
        }

        public override void SendCommand(PathStore ps)
        {
            call(ps, p => new PathStoreResponse { Result = p.PathRecordStore() });
        }

        public override void SendCommand(MoveStop ms)
        {
            call(ms, p => new CommandResponse { Result = p.MoveStop() });
        }

        public override void SendCommand(Limit l)
        {
            call(l, p => new CommandResponse { Result = p.Limit(l.Limits, l.Abs, l.Select, l.VMin, l.FrameID, l.Frame) });
        }

        public override void SendCommand(LimitStop l)
        {
            call(l, p => new CommandResponse { Result = p.LimitStop() });
        }

        public override void SendCommand(TCPConfiguration tc)
        {
            call(tc, p => new CommandResponse { Result = p.TCPConfig(tc.Offset) });
        }
    }
}
