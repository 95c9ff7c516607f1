// Plain stand-in for the driver box (ComputeBox), a device that is not rebuilt here. It listens on
// 127.0.0.1 only: XML-RPC commands on the command port, GET /status.xml on port 80, and the robot
// program connection on port 49253. Every XML-RPC call is printed and kept in Calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CookComputing.XmlRpc;

namespace ComputeBox
{
    public class Box
    {
        /// <summary>
        /// The methods of XMLRPC/XmlRpcFunctions.cs. Those not handled below are commands that answer 0.
        /// </summary>
        private static readonly string[] METHODS =
        {
            "cb_robot_configuration", "cb_tcp", "ft_bias", "ft_ftcontrol", "ft_ftcontrol_stop", "ft_handguide",
            "cb_set_secondary_ip", "cb_wait", "cb_move_init", "cb_move_path", "cb_move", "cb_move_stop",
            "cb_path_record_start", "cb_path_record_stop", "cb_path_record_store", "cb_path_delete",
            "cb_path_get_list", "ft_sensor_filter", "ft_limit_stop", "ft_limit"
        };

        private readonly string _swVersion;
        private readonly string[] _devices;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<Tuple<string, object[]>> _calls = new List<Tuple<string, object[]>>();

        private readonly SortedDictionary<int, double[]> _paths = new SortedDictionary<int, double[]>();
        private bool _isRecording;
        private double[] _lastRecording;
        private int _nextPathId = 1000;

        /// <param name="devices">Each "deviceType:serial".</param>
        public Box(string swVersion, params string[] devices)
        {
            _swVersion = swVersion;
            _devices = devices;
        }

        /// <summary>
        /// The XML-RPC port; 0 picks a free one.
        /// </summary>
        public int RpcPort { get; private set; }

        public Tuple<string, object[]>[] Calls
        {
            get { lock (_calls) return _calls.ToArray(); }
        }

        /// <summary>
        /// Listens for XML-RPC on rpcPort and, when given, for the status page and the robot program.
        /// </summary>
        public void Start(int rpcPort, int statusPort = 0, int programPort = 0)
        {
            RpcPort = listen(rpcPort, serveRpc);
            if (statusPort != 0)
            {
                listen(statusPort, serveStatus);
            }
            if (programPort != 0)
            {
                listen(programPort, keepOpen);
            }
        }

        public void Stop()
        {
            _listeners.ForEach(l => l.Stop());
        }

        private int listen(int port, Action<NetworkStream> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _listeners.Add(listener);

            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            using (client)
                            {
                                // A connection that closes early, such as the program's connect probe, is dropped.
                                try { serve(client.GetStream()); }
                                catch (Exception) { }
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();

            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void keepOpen(NetworkStream stream)
        {
            Console.WriteLine("robot program connection opened");
            while (stream.Read(new byte[256], 0, 256) > 0) { }
            Console.WriteLine("robot program connection closed");
        }

        private void serveStatus(NetworkStream stream)
        {
            readRequest(stream);
            var devices = _devices.Select(d => d.Split(':')).Select(d =>
                $"<devices><serial>{d[1]}</serial><deviceType>{d[0]}</deviceType></devices>");
            var body = $"<status><computebox><swversion>{_swVersion}</swversion></computebox>{string.Concat(devices)}</status>\r\n";
            respond(stream, "application/xml", body);
        }

        private void serveRpc(NetworkStream stream)
        {
            var args = XmlRpcValues.ParseCall(readRequest(stream), out var method);
            Console.WriteLine("{0}({1})", method, string.Join(", ", args.Select(format)));
            lock (_calls)
            {
                _calls.Add(Tuple.Create(method, args));
            }

            string response;
            try
            {
                response = XmlRpcValues.MethodResponse(execute(method, args));
            }
            catch (Exception e)
            {
                response = XmlRpcValues.Fault(1, e.Message);
            }
            respond(stream, "text/xml", response);
        }

        private object execute(string method, object[] args)
        {
            lock (_paths)
            {
                switch (method)
                {
                    case "cb_path_record_start":
                        _isRecording = true;
                        return 0;
                    case "cb_path_record_stop":
                        // No robot moves here: a recording starts at the zero pose.
                        var anyRecorded = _isRecording;
                        _isRecording = false;
                        var startPose = new double[6];
                        _lastRecording = anyRecorded ? startPose : _lastRecording;
                        return new Dictionary<string, object> { { "anyRecorded", anyRecorded }, { "startPose", startPose } };
                    case "cb_path_record_store":
                        if (_lastRecording == null)
                        {
                            return -1;
                        }
                        _paths[_nextPathId] = _lastRecording;
                        _lastRecording = null;
                        return _nextPathId++;
                    case "cb_path_get_list":
                        return new Dictionary<string, object> { { "path_ids", _paths.Keys.ToArray() }, { "first_points", _paths.Values.ToArray() } };
                    case "cb_path_delete":
                        return _paths.Remove((int)args[0]) ? 0 : -1;
                }
            }

            if (!METHODS.Contains(method))
            {
                throw new Exception("unknown method " + method);
            }
            return 0;
        }

        private static string format(object value)
        {
            return value is object[] items ? "[" + string.Join(", ", items.Select(format)) + "]" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the header and, where it names a length, the body, which it returns.
        /// </summary>
        private static string readRequest(NetworkStream stream)
        {
            var received = new MemoryStream();
            var buffer = new byte[4096];
            int headerEnd = -1, length = 0;
            while (headerEnd < 0 || received.Length < headerEnd + length)
            {
                var read = stream.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    throw new IOException("request ended early");
                }
                received.Write(buffer, 0, read);

                // Only the header is searched, and only until it is complete.
                var text = headerEnd < 0 ? Encoding.ASCII.GetString(received.ToArray()) : string.Empty;
                var end = text.IndexOf("\r\n\r\n");
                if (end >= 0)
                {
                    headerEnd = end + 4;
                    var header = text.Substring(0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .FirstOrDefault(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                    length = header == null ? 0 : int.Parse(header.Substring(15).Trim());
                }
            }
            return Encoding.UTF8.GetString(received.ToArray(), headerEnd, length);
        }

        /// <summary>
        /// The whole response goes out in one write, then the connection closes.
        /// </summary>
        private static void respond(NetworkStream stream, string contentType, string body)
        {
            var content = Encoding.UTF8.GetBytes(body);
            var header = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {contentType}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(header.Concat(content).ToArray(), 0, header.Length + content.Length);
        }
    }
}
