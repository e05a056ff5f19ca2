/*
 * Shows the all-time workout log for a chosen year and month, and exports the whole log either to
 * a file picked in a save dialog or to a USB stick. Reset fills the year list on the UI thread
 * once it has the years, on ParaControl devices only after the log has been loaded. Picking a year
 * rebuilds the month list, and picking a month calls LoadHistory to fill LogGrid. Touch input
 * arrives through Release, which sends it to the file-name dialog or the result panel before the
 * buttons. Copy progress and results come from WorkoutRecording events and are shown in
 * LogExportResult.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCU_VI.GUI.Popups
{
	/// <summary>
	/// Interaction logic for AllTimeWorkoutLog.xaml
	/// </summary>
	public partial class AllTimeWorkoutLog : UserControl, IGuiDialog
	{
		public AllTimeWorkoutLog()
		{
			InitializeComponent();
			// HandleLanguageChanged is called once by hand so the texts and month names are set
			// before the first language change is raised.
			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			HandleLanguageChanged(this, EventArgs.Empty);

			LogExportResult.Done += LogExportResult_Done;
			WorkoutRecording.GetInstance.CopyLogsDone += Instance_CopyWorkoutsDone;
			WorkoutRecording.GetInstance.CopyWorkoutsProgress += WorkoutRecording_CopyWorkoutsProgress;
			InitComboBox();
		}

		private void Instance_CopyWorkoutsDone(object sender, EventArgsCopyLog e)
		{
			// The copy events may be raised off the UI thread, so the control updates are queued
			// on the Dispatcher.
			this.Dispatcher.InvokeAsync(() =>
			{
				LogExportResult.SetButtonVisible(true);
				// The copy counts as a success if either the local or the remote copy worked.
				if (e.SuccessLocal || e.SuccessRemote)
				{
					Logger.Instance.Log(Logger.LogLevel.LongTerm, "Copy Workouts to USB");
					LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("WorkoutCopySuccess"));
				}
				else
				{
					LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
				}
			}, DispatcherPriority.Normal);
		}

		private void WorkoutRecording_CopyWorkoutsProgress(object sender, EventArgsProgress e)
		{
			this.Dispatcher.InvokeAsync(() =>
			{
				// At 100 % the percentage is replaced by a waiting note; at 42 the text ends in "
				// (42 %)".
				LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles") + (e.Progress_Percent == 100 ? GuiHelper.GetString("AFewMoments") : " (" + e.Progress_Percent.ToString() + " %)"));
			});
		}

		private void InitComboBox()
		{
			cbMonth.Items.Clear();
			// Each of the 12 items keeps its month number in Tag and shows it as, say, "03 - "
			// plus the culture's short month name.
			for (int i = 1; i < 13; i++)
			{
				ComboBoxItem cbi = new ComboBoxItem();
				cbi.Tag = i;
				cbi.Content = i.ToString("00") + " - " + DisplayOptionsManagement.MyCurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(i);
				cbMonth.Items.Add(cbi);
			}
		}

		private void LogExportResult_Done(object sender, EventArgs e)
		{
			// Raised when the result panel is closed; it hides the panel and unlocks the year and
			// month pickers that the export locked.
			LogResultPanel.Visibility = System.Windows.Visibility.Hidden;
			cbMonth.IsEnabled = cbYear.IsEnabled = true;
		}

		private void MyErrorHistory_TouchDown(object sender, TouchEventArgs e)
		{
			e.Handled = false; //reset, so compatibility events are triggered
		}

		/// <summary>
		/// Lädt Log-Inhalte und zeigt dieses an
		/// </summary>
		public void LoadHistory(int year, int month)
		{
			// Old rows are removed first so the new month's entries are not added below the
			// previous ones.
			LogGrid.Children.Clear();
			LogGrid.RowDefinitions.Clear();

			if (OptionsManagement.GetInstance.IsParaControl(false))
			{
				// On ParaControl the grid fill is queued on the Dispatcher from a worker task, so
				// it runs after this call returns instead of inside it.
				Task.Run(() =>
				{
					Dispatcher.InvokeAsync(async () =>
					{
						WorkoutRecording.GetAllTimeLogFileContent(year, month, ref LogGrid);
					});
				});
			}
			else
			{
				WorkoutRecording.GetAllTimeLogFileContent(year, month, ref LogGrid);
			}
		}



		public bool DoGUIBack()
		{
			throw new NotImplementedException();
		}

		public event EventHandler Done;

		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
			throw new NotImplementedException();
		}

		public void HandleLanguageChanged(object sender, EventArgs e)
		{
			HistoryHeader.Text = GuiHelper.GetString("AllTimeLog");
			ExportallText.Text = GuiHelper.GetString("ExportAll");
			Year.Text = GuiHelper.GetString("Year");
			Month.Text = GuiHelper.GetString("Month");
			tOK.Text = GuiHelper.GetString("OK");
			InitComboBox();

		}

		public void KeyboardInput(Key key, bool isDown = true)
		{
			throw new NotImplementedException();
		}

		public void Press(System.Windows.Point p)
		{
		}

		public void Release(System.Windows.Point p)
		{
			// Open overlays take every touch: a release outside them is ignored by the return, so
			// the buttons behind cannot be hit.
			if (MyEnterFileName.IsVisible)
			{
				//that has priority
				if (GuiHelper.IsPointInControl(p, MyEnterFileName))
				{
					MyEnterFileName.Release(p);
				}
				return;
			}
			else if (LogResultPanel.IsVisible)
			{
				if (GuiHelper.IsPointInControl(p, LogExportResult))
				{
					LogExportResult.Release(p);
				}
				return;
			}
			if (GuiHelper.IsPointInControl(p, ErrorHistoryOK))
			{
				Done?.Invoke(this, EventArgs.Empty);
				// The grid is emptied after Done has been raised, so it is blank the next time the
				// popup opens.
				LogGrid.Children.Clear();
			}
			else if (GuiHelper.IsPointInControl(p, ExportAll))
			{
				// The close button is hidden while copying and is shown again by the done handler
				// or on failure.
				LogExportResult.SetButtonVisible(false);
				Export();
			}
		}

		public async void Export()
		{
			if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
			{
				string criteria = "zip files (*.zip)|*.zip";

				var basicString = ((Logic.Service.OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(Logic.Service.OptionString)));

				// The serial number becomes the default file name, with dots and commas as
				// underscores: "12.34,5" gives "12_34_5_AllTimeLog.zip".
				string defaultvalue = basicString.Value.Replace(".", "_");
				defaultvalue = defaultvalue.Replace(",", "_");
				string path = GuiHelper.SelectSaveFile(criteria, defaultvalue + "_AllTimeLog.zip");
				// A null path means the dialog was cancelled, so the pickers are unlocked and the
				// panel stays hidden.
				if (path != null)
				{
					LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
					cbMonth.IsEnabled = cbYear.IsEnabled = false;
					LogResultPanel.Visibility = System.Windows.Visibility.Visible;
					
					if (await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, path, Logic.Communication.Protocols.Remote.coscomParaControl_Service_DeviceImplementation.FileTypeEnum.AllTime) == false)
					{
						LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
						LogExportResult.SetButtonVisible(true);
					}
				}
				else
				{
					cbMonth.IsEnabled = cbYear.IsEnabled = true;
					LogResultPanel.Visibility = System.Windows.Visibility.Hidden;
				}
			}
			else
			{
				if (CommonFunctions.IsRemovableDevicePresent() == false)
				{
					LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
					LogExportResult.SetButtonVisible(true);
				}
				else if (MyEnterFileName.CountOfUSBDrives > 1)
				{
					MyEnterFileName.ShowUSBSticks();
					MyEnterFileName.Visibility = System.Windows.Visibility.Visible;
					cbMonth.IsEnabled = cbYear.IsEnabled = false;
				}
				else
				{
					LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
					if (await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, null, Logic.Communication.Protocols.Remote.coscomParaControl_Service_DeviceImplementation.FileTypeEnum.AllTime) == false)
					{
						LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
						LogExportResult.SetButtonVisible(true);
					}
				}
				// These lines run in every branch, including the no-USB case, so the failure or
				// wait text is visible; the pickers stay locked until the panel is closed.
				cbMonth.IsEnabled = cbYear.IsEnabled = false;
				LogResultPanel.Visibility = System.Windows.Visibility.Visible;
			}
		}

		public void Reset()
		{
			// Runs on a worker task so loading the ParaControl log does not block the UI; list
			// updates then go through Dispatcher.Invoke.
			Task.Run(async () =>
			{
				if (OptionsManagement.GetInstance.IsParaControl())
				{
					await WorkoutRecording.GetInstance.LoadPC6_AllTimeLog();
				}
				this.Dispatcher.Invoke(() =>
				{
					cbYear.Items.Clear();
					foreach (var item in WorkoutRecording.getAllTimeLogYears)
					{
						try
						{
							ComboBoxItem year = new ComboBoxItem();
							year.Content = item;
							// A year that is not a number throws here and is skipped by the empty
							// catch.
							year.Tag = int.Parse(item);
							cbYear.Items.Add(year);
						}
						catch
						{ }
					}
					if (cbYear.Items.Count > 0)
					{
						// The newest year is the last item; selecting it raises
						// cbYear_SelectionChanged, which rebuilds the month list.
						cbYear.SelectedIndex = cbYear.Items.Count - 1;
					}
					if (cbMonth.Items.Count > 0)
					{
						// Selecting the last month raises cbMonth_SelectionChanged and so loads
						// that month's log.
						cbMonth.SelectedIndex = cbMonth.Items.Count - 1;
					}
					else
					{
						cbMonth.SelectedIndex = -1;
						MyErrorHistory.Text = "";
					}
					LogResultPanel.Visibility = System.Windows.Visibility.Hidden;
					MyEnterFileName.Visibility = System.Windows.Visibility.Hidden;
					cbMonth.IsEnabled = cbYear.IsEnabled = true; //re-enable
					// The USB stick list is refreshed so the next export sees the drives that are
					// present now.
					MyEnterFileName.ShowUSBSticks();
				});
			});
		}

		private void cbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbYear.SelectedItem != null)
			{
				cbMonth.Items.Clear();
				// Only months that have log data for the chosen year are listed, read from the
				// year kept in the item's Tag.
				foreach (var item in WorkoutRecording.GetAllTimeLogMonths((int)((ComboBoxItem)cbYear.SelectedItem).Tag))
				{
					try
					{
						ComboBoxItem month = new ComboBoxItem();
						month.Content = int.Parse(item).ToString("00") + " - " + DisplayOptionsManagement.MyCurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(int.Parse(item));
						month.Tag = int.Parse(item);
						cbMonth.Items.Add(month);
					}
					catch
					{ }
				}
				
				try
				{
					// LoadHistory runs here only if a month is still selected after the list was
					// rebuilt.
					if (cbMonth.SelectedItem != null)
					{
						LoadHistory((int)((ComboBoxItem)cbYear.SelectedItem).Tag, (int)((ComboBoxItem)cbMonth.SelectedItem).Tag);
					}
				}
				catch { }
			}
		}

		private void cbMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Both pickers must have a selection, since the year and the month are read from their
			// Tags.
			if (cbYear.SelectedItem != null && cbMonth.SelectedItem != null)
			{
				try
				{
					LoadHistory((int)((ComboBoxItem)cbYear.SelectedItem).Tag, (int)((ComboBoxItem)cbMonth.SelectedItem).Tag);
				}
				catch { }
			}
		}
	}
}
