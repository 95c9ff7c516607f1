// Plain stand-in for the driver box (ComputeBox): starts Box on 127.0.0.1 and runs until killed.
// Usage: ComputeBox.exe [swversion] [deviceType:serial ...]
using System;
using System.Linq;
using System.Threading;

namespace ComputeBox
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var box = new Box(args.Length > 0 ? args[0] : "1.0.0", args.Skip(1).ToArray());
            box.Start(41414, 80, 49253);
            Console.WriteLine("ComputeBox stand-in on 127.0.0.1: XML-RPC 41414, status 80, robot program 49253");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
