/*
 * xUnit tests that start an in-process Box, connect an XMLRPCClient to it over loopback, and check
 * the responses the client raises through ReceiveEvent. Each test sends a command and reads
 * _responses.Last() straight after, so the tests expect SendCommand to raise ReceiveEvent before
 * it returns. Box.Calls holds the method name and argument array the box received, so tests can
 * check what actually reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ComputeBox;
using SOLSALOR.Comm;
using SOLSALOR.XMLRPC;
using Xunit;

namespace SOLSALOR.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own box, client and
    /// response list, and Dispose stops that test's box.
    /// </summary>
    public class XMLRPCClientTests : IDisposable
    {
        private readonly Box _box = new Box("1.0.0");
        private readonly XMLRPCClient _client = new XMLRPCClient();
        private readonly List<CommandResponse> _responses = new List<CommandResponse>();

        public XMLRPCClientTests()
        {
            // The client connects to whatever port RpcPort reports after Start(0).
            _box.Start(0);
            // The handler is attached before Connect, so every response from the first command on
            // is captured.
            _client.ReceiveEvent += (s, e) => _responses.Add(e.CommandResponse);
            _client.Connect(IPAddress.Loopback, (ushort)_box.RpcPort);
        }

        public void Dispose()
        {
            _box.Stop();
        }

        [Fact]
        public void RecordingIsStoredListedAndDeletedAsThePageSendsIt()
        {
            Assert.True(_client.IsConnected);

            _client.SendCommand(new PathRecordingStop());
            // With no recording in progress, a stop is expected to return -1.
            Assert.Equal(-1, Assert.IsType<PathRecordingStopResponse>(_responses.Last()).Result);

            _client.SendCommand(new PathRecordingStart());
            _client.SendCommand(new PathRecordingStop());
            var stop = Assert.IsType<PathRecordingStopResponse>(_responses.Last());
            Assert.Equal(0, stop.Result);
            Assert.Equal(6, stop.FirstPoint.Length);

            _client.SendCommand(new PathStore());
            var id = Assert.IsType<PathStoreResponse>(_responses.Last()).Result;
            // Stored path ids are expected to start at 1000.
            Assert.True(id >= 1000);

            _client.SendCommand(new PathGetList());
            var path = Assert.Single(Assert.IsType<PathGetListResponse>(_responses.Last()).Paths);
            Assert.Equal(id, path.PathID);
            Assert.Equal(stop.FirstPoint, path.FirstPoint);

            _client.SendCommand(new PathDelete { PathID = id });
            Assert.Equal(0, Assert.IsType<PathDeleteResponse>(_responses.Last()).Result);

            _client.SendCommand(new PathGetList());
            Assert.Empty(Assert.IsType<PathGetListResponse>(_responses.Last()).Paths);
        }

        [Fact]
        public void RobotConfigAndSecondaryIPReachTheBoxWithTheirValues()
        {
            _client.SendCommand(new RobotConfig());
            Assert.Equal(0, Assert.IsType<RobotConfigResponse>(_responses.Last()).Result);
            Assert.Equal("cb_robot_configuration", _box.Calls.Last().Item1);
            // A default RobotConfig is expected to reach the box as these six values, in this
            // order.
            Assert.Equal(new object[] { 1.75, 1500.0, 2, 4, 3000.0, 0.2 }, _box.Calls.Last().Item2);

            _client.SendCommand(new SecondaryIP { IP = IPAddress.Parse("127.0.0.3"), Netmask = IPAddress.Parse("255.255.255.0") });
            Assert.Equal(0, Assert.IsType<SecondaryIPResponse>(_responses.Last()).Result);
            Assert.Equal(new object[] { "127.0.0.3", "255.255.255.0" }, _box.Calls.Last().Item2);
        }

        [Fact]
        public void ConnectWhereNothingListensLeavesItDisconnected()
        {
            // Stopping the box first leaves nothing listening on its port.
            _box.Stop();
            var client = new XMLRPCClient();

            client.Connect(IPAddress.Loopback, (ushort)_box.RpcPort);

            Assert.False(client.IsConnected);
        }

        [Fact]
        public void CallThatCannotReachTheBoxRaisesErrorThenNullResponse()
        {
            var events = new List<string>();
            _client.ErrorEvent += (s, e) => events.Add("error");
            // This handler runs after the constructor's handler, so _responses also receives the
            // null response.
            _client.ReceiveEvent += (s, e) => events.Add(e.CommandResponse == null ? "null" : "response");
            _box.Stop();

            _client.SendCommand(new Bias { Enable = true });

            // The error must be reported before the null response.
            Assert.Equal(new[] { "error", "null" }, events);
            Assert.False(_client.IsConnected);
        }
    }
}
