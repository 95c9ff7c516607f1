using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

// The controller's variable table is shared by the whole process and the status page has a fixed port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLSALOR.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Fails when the condition does not hold within 5 s.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }
    }
}
