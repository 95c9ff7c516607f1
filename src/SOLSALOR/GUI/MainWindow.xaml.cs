using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using SOLSALOR.Comm;
using SOLSALOR.Etc;
using Common;

namespace SOLSALOR.GUI
{
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		private readonly ManualResetEvent _quitFromFindMyParent = new ManualResetEvent(false);
		public SOLSALOR.Comm.CommandClient CommandClient { get; private set; }
		private readonly IconPage _iconPage = new IconPage();
		private readonly PathRecording _pathRecording = new PathRecording();
		private readonly IPage[] _ipages;

		public MainWindow(CommandClient commandClient)
		{ 
			InitializeComponent();

			CommandClient = commandClient;
			CommandClient.ReceiveEvent += CommandClient_ReceiveEvent;

			_ipages = new IPage[] { _iconPage, _pathRecording };

			_iconPage.Button.Click += (sender, e) => GoToPathRecordingPage();

			// Back to...
			_pathRecording.Button.Click += (sender, e) => GoToIcon();

			// try to find SMART HMI main window (the parent)
			findMyParent();
		}

		private void CommandClient_ReceiveEvent(object sender, CommandResponseArgs e)
		{
			// One by one
			foreach(var page in _ipages)
			{
				page.OnResponse(e);
			}
		}

		/// <summary>
		/// Releases the finder thread's one-second wait, so it exits and does not keep a closed
		/// window alive.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Inform the thread it's time to quit - no one part of the app should call Environment.Exit()
			_quitFromFindMyParent.Set();
			base.OnClosing(e);
		}

		void findMyParent()
		{
			// This thread is intended to find a "parent" window, because we need to be always on the top of smartHMI
			var thread = new Thread(() =>
			{
				// Polls once a second until smartHMI has its main window or the window closes. The
				// window stays hidden until an owner is set.
				while (true)
				{
					var process = System.Array.Find(Process.GetProcesses(), s => s.ProcessName.ToLower().Equals("smarthmi"));
					if (process != null && process.MainWindowHandle != IntPtr.Zero)
					{
						Utils.SmartHMIWindowHandle = process.MainWindowHandle;

						// Make smartHMI the owner of this window
						this.Dispatcher.BeginInvoke(new Action(() =>
						{
							var helper = new WindowInteropHelper(this);
							// With smartHMI as owner, this window stays above it.
							helper.Owner = Utils.SmartHMIWindowHandle;

							// default...
							GoToIcon();
							this.Show();
						}), null);

						break;
					}

					if (_quitFromFindMyParent.WaitOne(TimeSpan.FromSeconds(1)))
					{
						break;
					}
				}
			});

			thread.Start();
		}

		public void OnProgramRunning(ProgramRunningEventArgs p)
		{
			// All
			foreach (var p2 in _ipages)
			{
				p2.OnProgramRunning(p);
			}
		}

		public void OnHearthBeat(HeathBeatEventArgs h)
		{
			// All
			foreach (var p in _ipages)
			{
				p.OnHearthBeat(h);
			}
		}

		public void GoToIcon()
		{
			NavigationService.Navigate(_iconPage);
			// The icon is a 37-pixel square at a fixed screen position, and the recording page has
			// its own fixed size. Both hand focus back to smartHMI.
			Width = Height = 37;
			Top = 384.0;
			Left = 1.0;

			_iconPage.NavigatedHere();
			Utils.SetFocusToSmartHMI();
		}

		public void GoToPathRecordingPage ()
		{
			NavigationService.Navigate(_pathRecording);
			
			Width = 520;
			Height = 750;
			Top = 50;
			Left = 40;

			_pathRecording.NavigatedHere();
			Utils.SetFocusToSmartHMI();
		}
		
	}
}
