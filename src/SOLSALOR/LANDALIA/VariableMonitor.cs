/*
 * Bridges KRC controller variables and the command client: the constructor hooks client events and
 * obtains sync and async variable services, and subclasses poll a command variable and call
 * sendCommand with its four-letter code. Each code handler reads its parameters as strings through
 * showVariable, converts them, packs them into a message and sends it; a read or conversion
 * failure is logged and nothing further is sent. Replies flow the other way, with each result
 * written to OR_RESULT and a robot-configuration reply setting the running flag.
 */
using System;
using SOLSALOR.Comm;
using PrimaryInterOp.Cross3Krc;

namespace SOLSALOR.LANDALIA
{
	public abstract class VariableMonitor
	{
		protected const string PROGSTATE_ACTIVE = "#P_ACTIVE";

		// Flags - PE
		protected const string WR_RUNNING	= "OR_WR_RUNNING[]";
		protected const string WR_RUNNING_ON = "1";
		protected const string WR_RUNNING_OFF = "0";
		protected const string RESULT		= "OR_RESULT";
		protected const string WAIT_TIMEOUT	= "OR_WAIT_TIMEOUT";
		protected const string FILTER_MODE	= "OR_FILTER_MODE_VALUE";

		protected const string FT_PARAM		= "OR_FT_TARGET";
		protected const string FT_HAND_PARAM= "OR_HANDGUIDE_TARGET";
		protected const string LIMIT_PARAM	= "OR_LIMIT_TARGET";
		
		/// <summary>
		/// Suffix order fixes the array layout: indices 0 to 5 hold X, Y, Z, C, B, A.
		/// </summary>
		protected readonly string[] LANDALIA_AXES = {"X", "Y", "Z", "C", "B", "A"};


		// Path Replay
		protected const string MOVE_SPEED = "OR_MOVE_SPEED";
		protected const string MOVE_ACCELERATION = "OR_MOVE_ACCELERATION";
		protected const string MOVE_ABS = "OR_MOVE_ABS";
		protected const string PATH_ID = "OR_PATH_ID";

		// Pin-in-Hole
		protected const string PIN_DISTANCE_MIN = "OR_PIN_DISTANCE_MIN";
		protected const string PIN_DISTANCE_MAX = "OR_PIN_DISTANCE_MAX";
		protected const string PIN_PUSHING_FORCE= "OR_PIN_PUSHING_FORCE";
		protected const string PIN_DELTA_FORCE  = "OR_PIN_DELTA_FORCE";
		protected const string PIN_EXPECTED_SPEED=	"OR_PIN_EXPECTED_SPEED";
		protected const string PIN_TIMEOUT		= "OR_PIN_TIMEOUT";
		protected const string PIN_COMPLIANCE	= "OR_PIN_COMPLIANCE";
		protected const string PIN_NON_COMPLIANT_FT_LIMITS	= "OR_PIN_N_COMP_FT_LIM";
		protected const string PIN_P	= "OR_PIN_P";

		// Space-X
		protected const string TCP_OFFSET = "OR_TCP_OFFSET_VAL";
		
		// COMMAND
		protected const string COMMAND = "OR_COMMAND[]";

		// NONE
		protected const string NONE = "NONE";
		/// <summary>
		/// Placeholder written to the command variable once a command is taken, so a repeat of the
		/// same command is seen as new.
		/// </summary>
		protected const string DUMMY = "XXXX";
		protected const string TRUE = "TRUE";

		// Class attributes
		protected readonly ICKSyncVar _syncVarClass;
		protected readonly ICKAsyncVar _asyncVarClass;
		protected readonly CommandClient _commandClient;
		

		public VariableMonitor(CommandClient commandClient)
		{
			_commandClient = commandClient ;
			_commandClient.ErrorEvent += commandClient_ErrorEvent;
			_commandClient.ReceiveEvent += commandClient_ReceiveEvent;

			// Initialize KRC data
			try
			{
				// If obtaining either service fails both stay null: setVariable then does nothing
				// and reports success, showVariable returns an empty string, and typed reads
				// throw.
				var factory = new KrcServiceFactoryClass();

				_asyncVarClass = (ICKAsyncVar) factory.GetService("WBC_KrcLib.AsyncVar", "Consistency Scheduler Action");
				_syncVarClass = (ICKSyncVar) factory.GetService("WBC_KrcLib.SyncVar", "Consistency Scheduler Action");

			}
			catch (Exception)
			{
				_asyncVarClass = null;
				_syncVarClass = null;
			}
		}

		public abstract void Start();
		public abstract void Stop();
		
		public abstract bool IsRunning { get; protected set; }

		// Event
		public event EventHandler<Common.ProgramRunningEventArgs> ProgramRunningEvent;
		
		
		// Set a KRC variable
		protected bool setVariable<T>(string varid, T value)
		{
			// Strings are wrapped in double quotes and other types are written as formatted, e.g.
			// the string XXXX is written with surrounding quotes while the int -1 is written as
			// -1.
			string valueToString = typeof(T) == typeof(string) ? "\"{0}\"" : "{0}";
			try
			{
				_syncVarClass?.SetVar(varid, String.Format(valueToString, value));
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		protected string showVariable(string varid)
		{
			try
			{

				// Failures and blank values both give an empty string; all double quotes are
				// stripped from the value.
				var variable = _syncVarClass.ShowVar(varid);
				if (!String.IsNullOrWhiteSpace(variable))
				{
					return variable.Replace("\"", String.Empty);
				}
			}
			catch (Exception)
			{
			}

			return String.Empty;
		}

		protected T showVariable<T>(string varid) where T : struct
		{
			var value = showVariable(varid);
			if (String.IsNullOrWhiteSpace(value))
			{
				// An empty read is an error here, so callers never receive a default value.
				throw  new Exception("Empty string: " + varid);
			}

			var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
			if (converter == null)
			{
				throw new Exception("Unknown converter");
			}

			// Conversion uses the invariant culture, so 1.5 parses the same regardless of locale;
			// an unparsable value throws.
			return (T) converter.ConvertFromInvariantString(value);
		}

		void commandClient_ErrorEvent(object sender, ErrorEventArgs e)
		{
			onError("commandClient_ErrorEvent", "?");
		}

		void commandClient_ReceiveEvent(object sender, CommandResponseArgs e)
		{
			// A missing response is reported to KRL as inactive with result -1.
			if(e == null || e.CommandResponse == null)
			{
				SetActiveFlagToKRL(false);
				setVariable<int>(RESULT, -1);
				return;
			}

			// It's robot configuration thus the app should start
			if (e.CommandResponse is RobotConfigResponse)
			{
				// Only a robot-configuration reply changes the running flag: active when its
				// result is 0.
				SetActiveFlagToKRL(e.CommandResponse.Result == 0);
			}
			
			
			// Every response's result is written, including the configuration reply's.
			setVariable<int>(RESULT, e.CommandResponse.Result);
		}
		
		protected void onProgramRunning(Common.ProgramRunningEventArgs r)
		{
			ProgramRunningEvent?.Invoke(this, r);
		}

		protected void onError(string source, string error)
		{
			var e = String.IsNullOrEmpty(error) ? "?" : error;
			Console.WriteLine("VM Error: {0} -> {1}", source, e);
		}

		protected void sendCommand(string command, bool isActive)
		{
			// Codes without a case, including NONE sent by the PE loop when the program stops, are
			// only logged.
			switch (command)
			{
				case "TCPC":
					commandTCPOffset();
					break;

				case "BIAS":
					_commandClient.SendCommand(new Bias {Enable = true});
					break;

				case "STOP":
					_commandClient.SendCommand(new MoveStop());
					break;

				case "HAND":
					commandHand();
					break;

				case "FTEN":
					commandForceTorque();
					break;

				case "FTST":
					_commandClient.SendCommand(new FTControlStop());
					break;

				case "LIEN":
					commandLimit();
					break;

				case "LIST":
					_commandClient.SendCommand(new LimitStop());
					break;

				case "FILT":
					commandFilter();
					break;

				case "WAIT":
					commandWait();
					break;

				// Paths
				case "PATH":
					commandPathReplay();
					break;

				default:
					Console.WriteLine("Unknown command: {0}", command);
					break;
			}
		}

		// Utils
		// From LANDALIA array
		protected void fillArrayWithLandaliaAxes<T>(ref T[] dst, string variablePrefix) where T : struct
		{
			// dst needs at least six elements; reads stop at the first failure, leaving earlier
			// entries filled, e.g. prefix OR_TCP_OFFSET_VAL. reads OR_TCP_OFFSET_VAL.X first.
			for (var i = 0; i < LANDALIA_AXES.Length; ++i)
			{
				dst[i] = showVariable<T>(variablePrefix + LANDALIA_AXES[i]);
			}
		}

		// From Euler angles to axis-angle
		protected void convertRotationFormat(ref double[] array)
		{
			// Entries 3, 4 and 5 were read as C, B and A in degrees and are overwritten with the
			// rotation vector's three components; entries 0 to 2 are untouched.
			var q = Etc.Quat.FromEulerAnglesDeg(array[3], array[4], array[5]);
			var v = q.RotVect;
			
			array[3] = v.Data[0];
			array[4] = v.Data[1];
			array[5] = v.Data[2];			
		}

		protected void commandTCPOffset()
		{
			try
			{
				var tc = new TCPConfiguration();
				fillArrayWithLandaliaAxes(ref tc.Offset, TCP_OFFSET + ".");
				convertRotationFormat(ref tc.Offset);
				_commandClient.SendCommand(tc);
			}
			catch (Exception e)
			{
				onError("commandTCPOffset", e.Message);
			}
		}

		protected void commandLimit()
		{
			try
			{
				var l = new Limit();
				fillArrayWithLandaliaAxes(ref l.Abs, LIMIT_PARAM + ".USE_ABS.");

				fillArrayWithLandaliaAxes(ref l.Frame, LIMIT_PARAM + ".FRAME_MOD.");
				convertRotationFormat(ref l.Frame);

				// showVariable has already removed quotes, so a frame type of #BASE gives 0 and
				// any other value, including an empty read, gives 1.
				l.FrameID = showVariable(LIMIT_PARAM + ".FRAME_TYPE").Equals("#BASE") ? 0 : 1;

				fillArrayWithLandaliaAxes(ref l.Limits, LIMIT_PARAM + ".LIMIT.");
				// Slots 6 and 7 hold the force and torque magnitude limits and their enable flags,
				// so Limits and Select need at least eight elements.
				l.Limits[6] = showVariable<double>(LIMIT_PARAM + ".FORCE_MAGN_LIMIT");
				l.Limits[7] = showVariable<double>(LIMIT_PARAM + ".TORQUE_MAGN_LIMIT");
				
				

				fillArrayWithLandaliaAxes(ref l.Select, LIMIT_PARAM + ".ENABLED_AXES.");
				l.Select[6] = showVariable<bool>(LIMIT_PARAM + ".ENABLE_FORCE_MAGN");
				l.Select[7] = showVariable<bool>(LIMIT_PARAM + ".ENABLE_TORQUE_MAGN");

				l.VMin = 0;
				_commandClient.SendCommand(l);
			}
			catch (Exception e)
			{
				onError("commandLimit", e.Message);
			}
			
		}

		protected void commandHand()
		{
			try
			{
				var h = new FTHandguide();
				fillArrayWithLandaliaAxes(ref h.ProportionalGain, FT_HAND_PARAM + ".P_GAIN.");
				fillArrayWithLandaliaAxes(ref h.IntegralGain, FT_HAND_PARAM + ".I_GAIN.");
				fillArrayWithLandaliaAxes(ref h.DerivativeGain, FT_HAND_PARAM + ".D_GAIN.");
				fillArrayWithLandaliaAxes(ref h.EnabledAxes, FT_HAND_PARAM + ".ENABLE.");
				// Unlike the force-torque command, no frame modifier is read or converted here.
				h.ThresholdF = showVariable<double>(FT_HAND_PARAM + ".F_SQR_TH");
				h.ThresholdT = showVariable<double>(FT_HAND_PARAM + ".T_SQR_TH");
				h.SaturationV = showVariable<double>(FT_HAND_PARAM + ".MAX_TRANS_SPEED");
				h.SaturationW = showVariable<double>(FT_HAND_PARAM + ".MAX_ROT_SPEED");
				_commandClient.SendCommand(h);
			}
			catch (Exception e)
			{
				onError("commandHand", e.Message);
			}
		}

		protected void commandForceTorque()
		{
			try
			{
				var f = new FTControl();
				fillArrayWithLandaliaAxes(ref f.ForceTorque, FT_PARAM + ".FT.");
				fillArrayWithLandaliaAxes(ref f.FrameModifier, FT_PARAM + ".FRAME_MOD.");
				convertRotationFormat(ref f.FrameModifier);

				fillArrayWithLandaliaAxes(ref f.ProportionalGain, FT_PARAM + ".P_GAIN.");
				fillArrayWithLandaliaAxes(ref f.IntegralGain, FT_PARAM + ".I_GAIN.");
				fillArrayWithLandaliaAxes(ref f.DerivativeGain, FT_PARAM + ".D_GAIN.");
				fillArrayWithLandaliaAxes(ref f.EnabledAxes, FT_PARAM + ".ENABLE.");
				_commandClient.SendCommand(f);
			}
			catch (Exception e)
			{
				onError("commandForceTorque", e.Message);
			}
		}

		protected void commandFilter()
		{
			try
			{
				// In the default unchecked context only the low 8 bits survive the byte cast, e.g.
				// 300 becomes 44.
				_commandClient.SendCommand(new SensorFilter {Filter = (byte) showVariable<int>(FILTER_MODE)});
			}
			catch (Exception e)
			{
				onError("commandFilter", e.Message);
			}
		}

		protected void commandWait()
		{
			try
			{
				_commandClient.SendCommand(new Wait {Timeout = showVariable<int>(WAIT_TIMEOUT)});
			}
			catch (Exception e)
			{
				onError("commandWait", e.Message);
			}
		}

		protected void commandPathReplay()
		{
			try
			{
				// Initializer reads happen before each send, so a failed PATH_ID read leaves
				// MoveInit already sent but no MovePath or Move.
				_commandClient.SendCommand(new MoveInit {Acceleration = showVariable<double>(MOVE_ACCELERATION), Speed = showVariable<double>(MOVE_SPEED)});
				_commandClient.SendCommand(new MovePath{PathID = showVariable<int>(PATH_ID)});
				_commandClient.SendCommand(new Move());

			}
			catch (Exception e)
			{
				onError("commandPathReplay", e.Message);
			}
		}

		public virtual void SetActiveFlagToKRL(bool isActive)
		{
			// Because T is string the flag is written quoted, as "1" or "0".
			setVariable<string>(WR_RUNNING, isActive ? WR_RUNNING_ON : WR_RUNNING_OFF);
		}
	}
}
