using System;
using SOLSALOR.Etc;
using Xunit;

namespace SOLSALOR.Tests
{
    public class QuatTests
    {
        private static void assertRotVect(double[] expected, Quat q)
        {
            for (var i = 0; i < 3; ++i)
            {
                Assert.Equal(expected[i], q.RotVect.Data[i], 9);
            }
        }

        [Fact]
        public void TurnAboutOneAxisGivesThatAxisTimesTheAngle()
        {
            assertRotVect(new[] { Math.PI / 2, 0, 0 }, Quat.FromEulerAnglesDeg(90, 0, 0));
            assertRotVect(new[] { 0, Math.PI / 4, 0 }, Quat.FromEulerAnglesDeg(0, 45, 0));
            assertRotVect(new[] { 0, 0, -Math.PI / 6 }, Quat.FromEulerAnglesDeg(0, 0, -30));
            assertRotVect(new double[] { 0, 0, 0 }, Quat.FromEulerAnglesDeg(0, 0, 0));
        }
    }
}
