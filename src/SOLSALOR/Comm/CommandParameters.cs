/*
 * Defines one parameter class per command. Each holds the values a SendCommand overload needs and
 * reports through HasTimeout whether the command is subject to a timeout. Every class except Wait
 * and Move returns true. Array fields come pre-sized, mostly with six entries and with eight for
 * two of Limit's arrays. Gain arrays default to a proportional gain of 1 and zero integral and
 * derivative gains.
 */
using SOLSALOR.Etc;
using System.Net;

namespace SOLSALOR.Comm
{
    /// <summary>
    /// HasTimeout is fixed per class, not per instance.
    /// </summary>
    public interface ICommandParameter
    {
        bool HasTimeout { get; }
    }

    public class Bias : ICommandParameter
    {
        public bool HasTimeout => true;

        public bool Enable = false;
    }

    public class FTControlStop : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class RobotConfig : ICommandParameter
    {
        public bool HasTimeout => true;
        /// <summary>
        /// All of these values are fixed, so an instance cannot be configured. They share their
        /// names with the parameters of the cb_robot_configuration call in IXmlRpcFunctions.
        /// </summary>
        public int RobotCycle { get { return 4; } }
        public int SensorCycle { get { return 2; } }
        public double MaxTransSpeed { get { return 1500.0; } }
        public double MaxRotSpeed { get { return 1.75; } }
        public double MaxTransAcc { get { return 3000.0; } }
        public double MaxRotAcc { get { return 0.2; } }
    }

    public class TCPConfiguration : ICommandParameter
    {
        public bool HasTimeout => true;
        public double[] Offset = new double[6];
    }

    public class SensorFilter : ICommandParameter
    {
        public bool HasTimeout => true;
        public byte Filter = 4; // Default: 4
    }

    public class FTControl : ICommandParameter
    {
        public bool HasTimeout => true;
        /// <summary>
        /// Per-axis arrays of six entries; all six EnabledAxes start false.
        /// </summary>
        public double[] ForceTorque = new double[6];
        public bool[] EnabledAxes = new bool[6];
        public byte FrameType = 0;
        public double[] FrameModifier = new double[6];
        public double[] ProportionalGain = new double[6] { 1, 1, 1, 1, 1, 1 };
        public double[] IntegralGain = new double[6] { 0, 0, 0, 0, 0, 0 };
        public double[] DerivativeGain = new double[6] { 0, 0, 0, 0, 0, 0 };
    }

    public class FTHandguide : ICommandParameter
    {
        public bool HasTimeout => true;
        public bool[] EnabledAxes = new bool[6];
        /// <summary>
        /// The thresholds and saturations default to 1.0, and all six EnabledAxes start false.
        /// </summary>
        public double ThresholdF = 1.0;
        public double ThresholdT = 1.0;
        public double SaturationV = 1.0;
        public double SaturationW = 1.0;
        public double[] ProportionalGain = new double[6] { 1, 1, 1, 1, 1, 1 };
        public double[] IntegralGain = new double[6] { 0, 0, 0, 0, 0, 0 };
        public double[] DerivativeGain = new double[6] { 0, 0, 0, 0, 0, 0 };
    }

    public class SecondaryIP : ICommandParameter
    {
        public bool HasTimeout => true;
        /// <summary>
        /// Defaults to the loopback address with a /24 netmask until it is set.
        /// </summary>
        public IPAddress IP = IPAddress.Parse("127.0.0.1");
        public IPAddress Netmask = IPAddress.Parse("255.255.255.0");
    }

    public class Wait : ICommandParameter
    {
        public bool HasTimeout => false;
        /// <summary>
        /// Starts at -1, and this is the one command here whose HasTimeout is false while it
        /// carries a value.
        /// </summary>
        public int Timeout = -1;
    }

    public class MoveInit : ICommandParameter
    {
        public bool HasTimeout => true;
        /// <summary>
        /// Speed and acceleration default to 1, FrameID defaults to 0 and Frame to six zeros.
        /// </summary>
        public double Speed = 1;
        public double Acceleration = 1;
        public int FrameID;
        public double[] Frame = new double[6];
    }

    public class MovePath : ICommandParameter
    {
        public bool HasTimeout => true;
        public int PathID;
    }

    /// <summary>
    /// Has no fields, and HasTimeout is false.
    /// </summary>
    public class Move : ICommandParameter
    {
        public bool HasTimeout => false;
    }

    public class MoveStop : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class PathRecordingStart : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class PathRecordingStop : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class PathDelete : ICommandParameter
    {
        public bool HasTimeout => true;
        public int PathID;
    }

    public class PathGetList : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class PathStore : ICommandParameter
    {
        public bool HasTimeout => true;
    }

    public class Limit : ICommandParameter
    {
        public bool HasTimeout => true;
        /// <summary>
        /// Limits and Select hold eight entries, while Abs holds six. VMin and FrameID default to
        /// 0.
        /// </summary>
        public double[] Limits = new double[8];
        public bool[] Abs = new bool[6];
        public bool[] Select = new bool[8];
        public double VMin;
        public int FrameID;
        public double[] Frame = new double[6];
    }

    public class LimitStop : ICommandParameter
    {
        public bool HasTimeout => true;
    }
}
