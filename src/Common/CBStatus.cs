/*
 * Queries a device's status over plain HTTP on port 80 and turns the XML reply into a software
 * version and a list of devices. Infos builds on the inherited TCPClient: it subscribes to
 * ConnectionEvent, starts the worker thread with Connect, and blocks until the first connection
 * event. It then subscribes to ReceiveEvent, sends a GET for /status.xml, waits for the reply and
 * disconnects before parsing. Both waits use ManualResetEvents that are set from handlers running
 * on the client's worker thread, and each handler is unsubscribed after its wait. Any failure
 * yields an empty version and an empty device array.
 */
using System;
using System.Net;
using System.Xml;
using System.Threading;
using System.Collections.Generic;

namespace Common
{
    public class CBStatus : TCPClient
    {
        /// <summary>
        /// One entry of the result: the label chosen from the deviceType code, and the serial text.
        /// </summary>
        public struct DeviceInfo
        {
            public string Name;
            public string Serial;
        }

        /// <summary>
        /// Returns (software version, devices) on success. It returns (empty string, empty array)
        /// when the connection fails, the reply is incomplete or any parse step throws.
        /// </summary>
        public Tuple<string, DeviceInfo[]> Infos(IPAddress ip)
        {
            var connectionMRE = new ManualResetEvent(false);

            // The handler fires on Connected and on ConnectionFailed alike. It is removed once it
            // has fired, so repeated calls do not add more handlers.
            EventHandler<ConnectionEventArgs> onConnection = (object sender, ConnectionEventArgs c) =>
            {
                connectionMRE.Set();
            };
            ConnectionEvent += onConnection;

            // The 2 s argument becomes the socket receive timeout, so a stalled read ends the
            // connection instead of blocking the worker thread forever.
            Connect(ip.ToString(), 80, TimeSpan.FromSeconds(2.0));
            // No timeout is needed here. After each attempt the worker raises either Connected or
            // ConnectionFailed, so the event is set within about the 2 s connect wait.
            connectionMRE.WaitOne();
            ConnectionEvent -= onConnection;
            connectionMRE.Close();

            // This reflects the socket after the first attempt, so a failed attempt goes straight
            // to the empty result. The worker keeps retrying in the background until the
            // Disconnect at the end stops it.
            if (isConnected)
            {
                var receivingMRE = new ManualResetEvent(false);
                String message = String.Empty;

                // The chunks are joined, since a reply may come in several reads. It is whole once
                // the status line has ended.
                EventHandler<ReceiveEventArgs> onReceive = (object sender, ReceiveEventArgs r) =>
                {
                    message += r.Message;

                    if (message.Contains("</status>\r\n"))
                    {
                        receivingMRE.Set();
                    }
                };
                ReceiveEvent += onReceive;

                // Connection: close asks the server to end the connection after the reply, and the
                // empty line ends the header block.
                var request = $"GET /status.xml HTTP/1.1\r\n"
                            + $"Host: {ip.ToString()}\r\n"
                            + $"Connection: close\r\n"
                            + $"Cache-Control: max-age=0\r\n"
                            + $"Accept: application/xml\r\n"
                            + $"Accept-Language: en-US\r\n"
                            + $"\r\n";

                Send(request);

                // Waits at most 2 s for the whole reply.
                receivingMRE.WaitOne(TimeSpan.FromSeconds(2.0));
                // Disconnect runs whether or not the reply was complete, and parsing then works on
                // whatever text arrived.
                Disconnect();
                ReceiveEvent -= onReceive;
                receivingMRE.Close();

                try
                {
                    // Only the text from the opening tag up to the next CRLF is kept, so the whole
                    // status element must sit on one line. If the tag is missing, IndexOf gives -1
                    // and the next IndexOf throws, which the catch turns into the empty result.
                    var i = message.IndexOf("<status>");
                    var e = message.IndexOf("\r\n", i);

                    message = message.Substring(i, e - i);

                    XmlDocument xml = new XmlDocument();

                    xml.LoadXml(message);

                    // The version is the swversion child of the first element with that tag. A
                    // missing element or child throws and leads to the empty result.
                    var swversion = xml.GetElementsByTagName("computebox")[0].SelectSingleNode("swversion").InnerText;
                    var devices = xml.GetElementsByTagName("devices");
                    var components = new List<DeviceInfo>();

                    // Each devices element yields one entry. A missing serial or a non-numeric
                    // deviceType throws and discards the whole list.
                    foreach (XmlNode device in devices)
                    {
                        var serial = device.SelectSingleNode("serial").InnerText;
                        var devType = int.Parse(device.SelectSingleNode("deviceType").InnerText);
                        var name = "";

                        // Codes outside 2 to 7 leave Name empty, but the entry is still added with
                        // its serial.
                        switch (devType)
                        {
                            case 2:
                                {
                                    name = "HEX-E/H";
                                    break;
                                }
                            case 3:
                                {
                                    name = "RG2-FT";
                                    break;
                                }
                            case 4:
                                {
                                    name = "VG10";
                                    break;
                                }
                            case 5:
                                {
                                    name = "RG2";
                                    break;
                                }
                            case 6:
                                {
                                    name = "RG6";
                                    break;
                                }
                            case 7:
                                {
                                    name = "Gecko Gripper";
                                    break;
                                }
                        }

                        components.Add(new DeviceInfo { Name = name, Serial = serial });
                    }

                    return new Tuple<string, DeviceInfo[]>(swversion, components.ToArray());
                }
                catch (Exception)
                {
                }
            }

            // This is also reached after a parse failure, when the connection is already closed.
            // Disconnect then joins the ended thread and raises Disconnected a second time.
            Disconnect();
            return new Tuple<string, DeviceInfo[]>(string.Empty, new DeviceInfo[0]);
        }
    }
}
