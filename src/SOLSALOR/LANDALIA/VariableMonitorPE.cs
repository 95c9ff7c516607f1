/*
 * Watches the controller's program state through a timer-driven async read and, while the program
 * is active, polls the command variable every 10 ms on its own thread, forwarding each new code to
 * sendCommand. The state callback writes _isProgActive, which the loop thread reads, and Start and
 * Stop share _isRunning to control the loop's life.
 */
using System;
using System.Threading;
using SOLSALOR.Comm;
using Common;

namespace SOLSALOR.LANDALIA
{
	public class VariableMonitorPE : VariableMonitor
	{
		private          readonly SetInfoWithTimer _timerProgState;
		private volatile bool                      _isProgActive;
		private volatile bool                      _isRunning;
		private          Thread                    _thread;

		public VariableMonitorPE(CommandClient commandClient) : base(commandClient)
		{
			try
			{
				_timerProgState =
					new SetInfoWithTimer(
						1,
						_asyncVarClass,
						"$PRO_STATE1",
						(s, a) =>
						{
							string state = s as string;
							// Active only when the value equals #P_ACTIVE; null or any other state
							// counts as stopped.
							_isProgActive = !string.IsNullOrEmpty(state) && state.Equals(PROGSTATE_ACTIVE);

							// Inform all
							onProgramRunning(new ProgramRunningEventArgs(_isProgActive));
						},
						(s, a) =>
						{
							this.Stop();
						});
			}
			catch (Exception)
			{
			}
		}

		public override bool IsRunning
		{
			get { return _timerProgState != null && (_isRunning && _timerProgState.IsRunning); }
			protected set {  } // nothing
		}

		private volatile string _latestOfMode = string.Empty;

		public override void Start()
		{
			if (_isRunning)
			{
				return;
			}

			// Set before the thread starts, so a second Start returns at once and a Stop right
			// after ends the loop.
			_isRunning = true;

			try
			{
				// If the timer could not be created this throws, and the catch logs it and stops.
				_timerProgState.Start();

				_thread = new Thread(() =>
				{
					var isSomethingHappening = false;
					var commandNow = DUMMY;
					while (_isRunning)
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(10));

						var isCommandToSend = false;
						if (_isProgActive)
						{
							isSomethingHappening = true;

							var command = showVariable(COMMAND);
							// E.g. KRL writes BIAS: it differs from XXXX, so it is sent and XXXX
							// written back; the next read of XXXX only updates commandNow.
							if (!commandNow.Equals(command))
							{
								if (!command.Equals(DUMMY))
								{
									isCommandToSend = true;
									setVariable<string>(COMMAND, DUMMY);
								}

								commandNow = command;
							}
						}
						else if (isSomethingHappening)
						{
							// Runs once per change from active to inactive: NONE is written and
							// forwarded.
							isCommandToSend = true;
							isSomethingHappening = false;
							commandNow = NONE;
							setVariable<string>(COMMAND, NONE);
						}


						// send
						if (isCommandToSend)
						{
							sendCommand(commandNow, isSomethingHappening);
						}
					}
				});

				_thread.Start();
			}
			catch (Exception e)
			{
				onError("PE::Start()", e.Message);
				this.Stop();
			}
		}

		public override void Stop()
		{
			_isRunning = false;

			_thread?.Join();
			_timerProgState?.Cancel();

			_thread = null;
		}
	}
}
