/*
 * Shows four status tiles on the small icon page, turning each green or red from the heartbeat
 * flags; the other page callbacks do nothing here, and btMini is exposed so the hosting window can
 * wire navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SOLSALOR.Comm;
using SOLSALOR.Etc;
using SOLSALOR.Properties;
using Common;

namespace SOLSALOR.GUI
{
	/// <summary>
	///     Interaction logic for IconPage.xaml
	/// </summary>
	public partial class IconPage : IPage
	{
		public IconPage ()
		{
			InitializeComponent();
		}

		public Button Button => btMini;

		MainWindow MainWindow => Application.Current.MainWindow as MainWindow;

		public void NavigatedHere()
		{
		}

		public void OnResponse(CommandResponseArgs cr)
		{
		}

		public void OnProgramRunning(ProgramRunningEventArgs p)
		{
		}

		public void OnHearthBeat(HeathBeatEventArgs h)
		{
			// Invoke in MAIN thread
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				var wr = matchColorToBool(h.IsWrConnectionOK);
				var ce = matchColorToBool(h.IsCeConnectionOK);
				var kp = matchColorToBool(h.IsLandaliaVarOK);
				var progRunning = matchColorToBool(h.IsProgramRunning);

				// Brushes are compared by reference, so a background is reassigned only when its
				// flag's colour changed since the last heartbeat.
				if (grWRRunning.Background != wr)
				{
					grWRRunning.Background = wr;
				}

				if (grCeComm.Background != ce)
				{
					grCeComm.Background = ce;
				}

				if (grLandaliaVar.Background != kp)
				{
					grLandaliaVar.Background = kp;
				}

				if (grPrRunning.Background != progRunning)
				{
					grPrRunning.Background = progRunning;
				}
			}));
		}

		private Brush matchColorToBool(bool b)
		{
			// A false flag means red, true means green.
			if(!b)
			{
				return Brushes.Red;
			}

			return Brushes.Green;		
		}
	}
}
