using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using ComputeBox;
using Xunit;

namespace SOLSALOR.Tests
{
    public class CBStatusTests
    {
        [Fact]
        public void InfosReadsTheVersionAndNamesTheKnownDevices()
        {
            var box = new Box("1.0.7", "3:A-17", "42:B-99");
            box.Start(0, 80);
            try
            {
                var infos = new CBStatus().Infos(IPAddress.Loopback);

                Assert.Equal("1.0.7", infos.Item1);
                Assert.Equal(new[] { "RG2-FT", "" }, infos.Item2.Select(d => d.Name));
                Assert.Equal(new[] { "A-17", "B-99" }, infos.Item2.Select(d => d.Serial));
            }
            finally
            {
                box.Stop();
            }
        }

        [Fact]
        public void InfosWaitsForABodyThatComesAfterTheHeader()
        {
            var listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    foreach (var part in new[] { "HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n", "<status><computebox><swversion>1.0.7</swversion></computebox></status>\r\n" })
                    {
                        stream.Write(Encoding.ASCII.GetBytes(part), 0, part.Length);
                        Thread.Sleep(200);
                    }
                }
            });
            try
            {
                Assert.Equal("1.0.7", new CBStatus().Infos(IPAddress.Loopback).Item1);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void InfosWhereNothingListensIsEmpty()
        {
            var infos = new CBStatus().Infos(IPAddress.Parse("127.0.0.2"));

            Assert.Equal(string.Empty, infos.Item1);
            Assert.Empty(infos.Item2);
        }

        [Fact]
        public void BoxVersionIsValidOnlyWithThisProgramsMajorAndMinor()
        {
            Assert.Equal("1.0.0", Constants.ProgramVersion);
            Assert.True(Constants.isValidComputeBoxVersion("1.0.7"));
            Assert.False(Constants.isValidComputeBoxVersion("1.1.0"));
            Assert.False(Constants.isValidComputeBoxVersion("2.0.0"));
            Assert.False(Constants.isValidComputeBoxVersion("1"));
            Assert.False(Constants.isValidComputeBoxVersion("invalid"));
            Assert.False(Constants.isValidComputeBoxVersion(""));
        }
    }
}
