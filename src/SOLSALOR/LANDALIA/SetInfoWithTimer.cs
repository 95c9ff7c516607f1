using System;
using System.Threading;
using PrimaryInterOp.Cross3Krc;

namespace SOLSALOR.LANDALIA
{
	/// <summary>
	/// Reads one KRL variable at once and then every few seconds, and hands each new value to
	/// onInfo as its sender. An unchanged value is not delivered again. A failed read or handler
	/// stops the polling and calls onError.
	/// </summary>
	public class SetInfoWithTimer
	{
		private readonly TimeSpan      _period;
		private readonly ICKAsyncVar   _asyncVar;
		private readonly string        _variable;
		private readonly EventHandler  _onInfo;
		private readonly EventHandler  _onError;
		private ManualResetEvent       _cancel = new ManualResetEvent(true);
		private volatile bool          _isRunning;

		public SetInfoWithTimer(int seconds, ICKAsyncVar asyncVar, string variable, EventHandler onInfo, EventHandler onError)
		{
			_period = TimeSpan.FromSeconds(seconds);
			_asyncVar = asyncVar;
			_variable = variable;
			_onInfo = onInfo;
			_onError = onError;
		}

		public bool IsRunning => _isRunning;

		public void Start()
		{
			if (_isRunning)
			{
				return;
			}

			// Each run has its own event, so a poll still finishing from an earlier run ends by itself.
			var cancel = new ManualResetEvent(false);
			_cancel = cancel;
			_isRunning = true;

			new Thread(() => poll(cancel)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Returns at once, without waiting for a poll in progress, so onError may call it.
		/// </summary>
		public void Cancel()
		{
			_isRunning = false;
			_cancel.Set();
		}

		private void poll(ManualResetEvent cancel)
		{
			string last = null;
			do
			{
				try
				{
					var value = _asyncVar.ShowVar(_variable);
					if (value != last)
					{
						last = value;
						_onInfo(value, EventArgs.Empty);
					}
				}
				catch (Exception)
				{
					_isRunning = false;
					_onError(this, EventArgs.Empty);
					return;
				}
			}
			while (!cancel.WaitOne(_period));
		}
	}
}
