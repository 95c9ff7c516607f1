using System.Linq;
using System.Net;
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
