/*
 * Drives the path-recording page: buttons send start, stop, store, list and delete commands
 * through the main window's command client, and replies reach OnResponse, which queues the
 * matching UI update onto the dispatcher. Start/stop is a toggle keyed on the button's text, store
 * is enabled only after a stop, and delete acts on the last integer path ID picked in the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLSALOR.Comm;
using SOLSALOR.Etc;
using SOLSALOR.Properties;
using Common;

namespace SOLSALOR.GUI
{
	/// <summary>
	///     Interaction logic for PathRecordingPage.xaml
	/// </summary>
	public partial class PathRecording : IPage
	{
		/// <summary>
		/// Path ID chosen for deletion; -1 when none is chosen.
		/// </summary>
		private int _lastSelectedPath = -1;

		public PathRecording ()
		{
			InitializeComponent();
			
			// The default value is "Start recording and... wait for robot configuration
			this.btStartStop.IsEnabled = false;
			this.btStore.IsEnabled = false;

			clearBtDelete();
			updateLastSaved("-");
			this.btHide.Click += btHide_Click;
		}

		public Button Button => btHide;

		private void clearBtDelete()
		{
			_lastSelectedPath = -1;
			this.btDelete.IsEnabled = false;
			this.btDelete.Content = Properties.Resources.str_delete_path.Replace("%s", "-");
		}

		private void updateLastSaved(string text)
		{
			this.tkLastSaved.Text = Properties.Resources.str_last_saved_path.Replace("%s", text);
		}


		void btHide_Click(object sender, RoutedEventArgs e)
		{
			clearBtDelete();
		}

		MainWindow MainWindow => Application.Current.MainWindow as MainWindow;

		public void NavigatedHere()
		{
			// Each visit re-requests the path list, so the list box is refreshed once the
			// PathGetListResponse arrives.
			this.btRefresh_Click(this, null);
		}


		public void OnResponse(CommandResponseArgs cr)
		{
			Action execute = null;

			// Read Path List
			if (cr.CommandResponse is PathGetListResponse)
			{
				execute = () =>
				{
					var res = cr.CommandResponse as PathGetListResponse;
					this.lbPaths.Items.Clear();
					foreach (var i in res.Paths)
					{
						lbPaths.Items.Add(i.PathID);
					}
				};
			}
			else if (cr.CommandResponse is PathStoreResponse)
			{
				execute = () =>
				{
					btRefresh_Click(this, null);

					// Results of 1000 or more are shown as the saved path number, e.g. 1003; lower
					// values are shown as an error, e.g. 5 followed by the error text in brackets.
					if (cr.CommandResponse.Result >= 1000)
					{
						updateLastSaved(cr.CommandResponse.Result.ToString());
					}
					else
					{
						updateLastSaved($"{cr.CommandResponse.Result} ({Properties.Resources.str_error})");
					}

					// Store stays disabled until another recording is stopped.
					this.btStore.IsEnabled = false;
				};
			}
			else if (cr.CommandResponse is PathDeleteResponse)
			{
				execute = () => { this.btRefresh_Click(this, null); };
			}

			if (execute != null)
			{
				// Invoke in MAIN thread
				this.Dispatcher.BeginInvoke(execute, null);
			}
		}


		public void OnProgramRunning(ProgramRunningEventArgs p)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.btStartStop.IsEnabled = p.IsRunning;
				// Any change in program state enables start/stop only while the program runs, and
				// if a recording is in progress it is stopped through the click handler, which
				// sends PathRecordingStop and enables store.
				if (this.btStartStop.Content.Equals(Properties.Resources.str_stop_recording))
				{
					this.btStartStop_Click(this, null);
				}
			}));
		}

		private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Utils.SetFocusToSmartHMI();
			// Clearing the selection raises SelectionChanged with no item, which leaves
			// _lastSelectedPath and the delete button as they were.
			lbPaths.SelectedItem = null;
		}

		private void btRefresh_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.CommandClient.SendCommand(new PathGetList());
			Grid_MouseUp(this, null);
		}

		private void btStartStop_Click(object sender, RoutedEventArgs e)
		{
			if (this.btStartStop.Content.Equals(Properties.Resources.str_start_recording))
			{
				this.btStartStop.Content = Properties.Resources.str_stop_recording;
				this.MainWindow.CommandClient.SendCommand(new PathRecordingStart());
				this.btStore.IsEnabled = false;
			}
			else
			{
				this.btStartStop.Content = Properties.Resources.str_start_recording;
				this.MainWindow.CommandClient.SendCommand(new PathRecordingStop());
				this.btStore.IsEnabled = true;
			}

			Utils.SetFocusToSmartHMI();
		}

		private void btStore_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.CommandClient.SendCommand(new PathStore());
			Utils.SetFocusToSmartHMI();
		}


		private void lbPaths_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int value;
			// Non-numeric items are ignored.
			if (this.lbPaths.SelectedItem != null && int.TryParse(this.lbPaths.SelectedItem.ToString(), out value))
			{
				_lastSelectedPath = value;
				this.btDelete.IsEnabled = true;
				this.btDelete.Content = Properties.Resources.str_delete_path.Replace("%s", _lastSelectedPath.ToString());
			}
		}

		private void btDelete_Click(object sender, RoutedEventArgs e)
		{
			// Do not ask for confirmation...
			this.MainWindow.CommandClient.SendCommand(new PathDelete {PathID = _lastSelectedPath});
			// The button is reset at once; the list refresh follows when PathDeleteResponse
			// arrives.
			clearBtDelete();

			Utils.SetFocusToSmartHMI();
		}

		public void OnHearthBeat(HeathBeatEventArgs h)
		{
		}
	}
}
