/*
 * A popup that shows a chart of one recorded workout metric, with axis labels, an average and a
 * maximum. Bicycle ergometers get heart rate, RPM, power and torque tabs; other devices get heart
 * rate, speed and elevation tabs. The constructor subscribes to language changes to set the tab
 * captions. Release routes a touch point either to the OK button, which raises Done, or to a tab,
 * which calls SetDetail. SetDetail relabels both axes, fills the average and maximum texts, and
 * asks the shared WorkoutRecording instance to draw into the Line shape.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Resources;

using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;

using MCU_VI.GUI.Controls;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic;
using System.Windows.Threading;
using System.Windows.Interop;

namespace MCU_VI.GUI.Popups
{
	public sealed partial class SummaryDetail : UserControl, IGuiDialog
	{
		/// <summary>
		/// Raised only from Release, when the released point lies on the OK control.
		/// </summary>
		public event EventHandler Done;





		/// <summary>
		/// Holds the metric last passed to SetDetail. It is Speed until SetDetail first runs.
		/// </summary>
		private WorkoutRecording.DetailToShow MyDetailToShow = WorkoutRecording.DetailToShow.Speed;


		public SummaryDetail()
		{
			this.InitializeComponent();
			// The handler is registered on the shared display options instance, so captions follow
			// every later language switch.
			DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
			// Called once directly so the captions are filled before any language change fires.
			HandleLanguageChanged(this,new EventArgs());
		}


		/// <summary>
		/// Picks tab captions by device type. Only the bicycle branch sets Summary4 and shows its
		/// tab. Collapsing GSummary4 elsewhere also blocks torque selection, because Release checks
		/// IsVisible.
		/// </summary>
		public void HandleLanguageChanged(object sender, EventArgs e)
		{
			if (OptionsManagement.IsBicycleErgometer)
			{
				Summary1.Text = GuiHelper.GetString("HRSummary");
				Summary2.Text = GuiHelper.GetString("RPMSummary");
				Summary3.Text = GuiHelper.GetString("PowerSummary");
				Summary4.Text = GuiHelper.GetString("TorqueSummary");
				GSummary4.Visibility = Visibility.Visible;
			}
			else
			{
				Summary1.Text = GuiHelper.GetString("HRSummary");
				Summary2.Text = GuiHelper.GetString("SpeedSummary");
				Summary3.Text = GuiHelper.GetString("ElevationSummary");
				GSummary4.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Relabels the chart for one metric. The x axis spans the current profile time in sixths,
		/// and the y axis spans each metric's range in quarters.
		/// </summary>
		internal void SetDetail(WorkoutRecording.DetailToShow detail)
		{
			int maxX = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfileTimeInThisRun;
			// Each tick divides by 6.0 and then truncates. For example, maxX 3600 gives 600, 1200,
			// 1800, 2400 and 3000, while maxX 100 gives x1 = 16, from 16.67 cut down.
			x6.Text = TimeValueConverter.FormatTime(maxX);
			x5.Text = TimeValueConverter.FormatTime((int)(maxX / 6.0 * 5));
			x4.Text = TimeValueConverter.FormatTime((int)(maxX / 6.0 * 4));
			x3.Text = TimeValueConverter.FormatTime((int)(maxX / 6.0 * 3));
			x2.Text = TimeValueConverter.FormatTime((int)(maxX / 6.0 * 2));
			x1.Text = TimeValueConverter.FormatTime((int)(maxX / 6.0));

			MyDetailToShow = detail;
			// Tab 2 serves both Speed and RPM, and tab 3 serves both Elevation and Power. One set
			// of tab controls therefore covers both device kinds.
			GSummary1.Style = detail == WorkoutRecording.DetailToShow.HR ? (Style)Resources["sActive"] : (Style)Resources["sInactive"];
			GSummary2.Style = (detail == WorkoutRecording.DetailToShow.Speed || detail == WorkoutRecording.DetailToShow.RPM) ? (Style)Resources["sActive"] : (Style)Resources["sInactive"];
			GSummary3.Style = (detail == WorkoutRecording.DetailToShow.Elevation || detail == WorkoutRecording.DetailToShow.Power) ? (Style)Resources["sActive"] : (Style)Resources["sInactive"];
			GSummary4.Style = (detail == WorkoutRecording.DetailToShow.Torque) ? (Style)Resources["sActive"] : (Style)Resources["sInactive"];

			switch (detail)
			{

				case WorkoutRecording.DetailToShow.Speed:
					{
						// The y1 to y3 labels split this span in quarters above the minimum, e.g. 2 to
						// 22 gives 7, 12 and 17. y0 and y4 show the configured min and max directly.
						double differenceDoubleTmp1 = OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit() - OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();

						// The unit is read once and passed as both source and target unit below.
						// The tick values are already in the current unit, because the span and
						// minimum come from GetValueForCurrentUnit.
						SpeedValue.UnitType speedTypeTmp = DisplayOptionsManagement.GetInstance.CurrentSpeedUnit;

						y0.Text = OptionsManagement.GetInstance.MinSpeed.GetValueStringForCurrentUnit(1) + " " + SpeedValue.GetCurrentUnitString();
						y1.Text = SpeedValue.GetValueString(differenceDoubleTmp1 / 4 + OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), speedTypeTmp, speedTypeTmp, 1) + " " + SpeedValue.GetCurrentUnitString();
						y2.Text = SpeedValue.GetValueString(differenceDoubleTmp1 / 4 * 2 + OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), speedTypeTmp, speedTypeTmp, 1) + " " + SpeedValue.GetCurrentUnitString();
						y3.Text = SpeedValue.GetValueString(differenceDoubleTmp1 / 4 * 3 + OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), speedTypeTmp, speedTypeTmp, 1) + " " + SpeedValue.GetCurrentUnitString();
						y4.Text = OptionsManagement.GetInstance.MaxSpeed.GetValueStringForCurrentUnit(1) + " " + SpeedValue.GetCurrentUnitString();

						AverageText.Text = GuiHelper.GetString("AverageSpeed");
						// The average and maximum use the configured speed decimals, while the
						// axis ticks use one decimal.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, OptionsManagement.GetInstance.DecimalsSpeed) +
							" " + SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
						MaxText.Text = GuiHelper.GetString("MaxSpeed");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, OptionsManagement.GetInstance.DecimalsSpeed) +
							" " + SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 151, 191, 22));
						// Every case sets the stroke first and then makes this same drawing call
						// with the selected metric.
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;

				case WorkoutRecording.DetailToShow.Elevation:
					{
						double differenceDoubleTmp1 = OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit() - OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit();

						// As with speed, the display unit is used as both source and target, since
						// the span comes from current-unit values.
						ElevationValue.ElevationUnitEnum elevationTypeTmp = DisplayOptionsManagement.GetInstance.CurrentElevationUnit;

						y0.Text = OptionsManagement.GetInstance.MinElevation.GetValueStringForCurrentUnit(1) + " " + ElevationValue.GetCurrentUnitString();
						y1.Text = ElevationValue.GetValueString(differenceDoubleTmp1 / 4 + 0, elevationTypeTmp, elevationTypeTmp, 1) + " " + ElevationValue.GetCurrentUnitString();
						y2.Text = ElevationValue.GetValueString(differenceDoubleTmp1 / 4 * 2 + 0, elevationTypeTmp, elevationTypeTmp, 1) + " " + ElevationValue.GetCurrentUnitString();
						y3.Text = ElevationValue.GetValueString(differenceDoubleTmp1 / 4 * 3 + 0, elevationTypeTmp, elevationTypeTmp, 1) + " " + ElevationValue.GetCurrentUnitString();
						y4.Text = OptionsManagement.GetInstance.MaxElevation.GetValueStringForCurrentUnit(1) + " " + ElevationValue.GetCurrentUnitString();

						AverageText.Text = GuiHelper.GetString("AverageElevation");
						// Elevation values use their own configured decimal count and the current
						// elevation unit.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgElevation.GetValueString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit, OptionsManagement.GetInstance.DecimalsElevation) +
							" " + ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
						MaxText.Text = GuiHelper.GetString("MaxElevation");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxElevation.GetValueString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit, OptionsManagement.GetInstance.DecimalsElevation) +
							" " + ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 117, 182));
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;

				case WorkoutRecording.DetailToShow.HR:
					{
						// The HR axis runs from 0 up to the configured maximum heart rate. For
						// example, 180 gives ticks of 45, 90 and 135 bpm, formatted with no
						// decimals.
						double differenceDoubleTmp1 = DisplayOptionsManagement.GetInstance.MaxHeartRate;

						y0.Text = "0 bpm";
						y1.Text = (differenceDoubleTmp1 / 4 + 0).ToString("N0") + " bpm";
						y2.Text = (differenceDoubleTmp1 / 4 * 2 + 0.0).ToString("N0") + " bpm";
						y3.Text = (differenceDoubleTmp1 / 4 * 3 + 0.0).ToString("N0") + " bpm";
						y4.Text = DisplayOptionsManagement.GetInstance.MaxHeartRate.ToString() + " bpm";

						AverageText.Text = GuiHelper.GetString("AverageHR");
						// Average and maximum heart rate are printed with default ToString and a
						// bpm suffix.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgHeartRate.ToString() + " bpm";
						MaxText.Text = GuiHelper.GetString("MaxHR");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxHeartRate.ToString() + " bpm";
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 234, 99, 29));
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;

				case WorkoutRecording.DetailToShow.RPM:
					{
						// The RPM axis has a fixed top of 180, so the ticks are 45, 90 and 135.
						// They use default double formatting rather than N0.
						double differenceDoubleTmp1 = 180;

						y0.Text = "0 rpm";
						y1.Text = (differenceDoubleTmp1 / 4 + 0) + " rpm";
						y2.Text = (differenceDoubleTmp1 / 4 * 2 + 0.0) + " rpm";
						y3.Text = (differenceDoubleTmp1 / 4 * 3 + 0.0) + " rpm";
						y4.Text = differenceDoubleTmp1 + " rpm";

						AverageText.Text = GuiHelper.GetString("AverageRPM");
						// The RPM average shows one decimal and the maximum none, with no unit
						// suffix appended.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgRPM.ToString("N1");
						MaxText.Text = GuiHelper.GetString("MaxRPM");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxRPM.ToString("N0");
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 117, 182));
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;

				case WorkoutRecording.DetailToShow.Power:
					{
						// Power is read and shown in watts whatever the display unit. For example,
						// 400 W gives ticks of 100, 200 and 300 W.
						double differenceDoubleTmp1 = OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W);

						AverageText.Text = GuiHelper.GetString("AveragePower");
						y0.Text = "0 W";
						y1.Text = (differenceDoubleTmp1 / 4 + 0).ToString("N0") + " W";
						y2.Text = (differenceDoubleTmp1 / 4 * 2 + 0.0).ToString("N0") + " W";
						y3.Text = (differenceDoubleTmp1 / 4 * 3 + 0.0).ToString("N0") + " W";
						y4.Text = differenceDoubleTmp1.ToString("N0") + " W";

						// Average and maximum power are formatted in watts with one decimal.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgPower.GetValueString(PowerValue.PowerUnitEnum.W, 1);
						MaxText.Text = GuiHelper.GetString("MaxPower");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxPower.GetValueString(PowerValue.PowerUnitEnum.W, 1);
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 151, 191, 22));
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;
				case WorkoutRecording.DetailToShow.Torque:
					{
						AverageText.Text = GuiHelper.GetString("AverageTorque");
						// Torque ticks keep one decimal. For example, a maximum of 50 gives 12.5,
						// 25.0 and 37.5 Nm.
						double differenceDoubleTmp1 = OptionsManagement.GetInstance.MaxTorque;

						y0.Text = "0.0 Nm";
						y1.Text = (differenceDoubleTmp1 / 4 + 0).ToString("N1") + " Nm";
						y2.Text = (differenceDoubleTmp1 / 4 * 2 + 0.0).ToString("N1") + " Nm";
						y3.Text = (differenceDoubleTmp1 / 4 * 3 + 0.0).ToString("N1") + " Nm";
						y4.Text = differenceDoubleTmp1.ToString("N1") + " Nm";

						// The average torque shows one decimal while the maximum shows none, and
						// neither gets a unit suffix.
						AverageValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgTorque.ToString("N1");
						MaxText.Text = GuiHelper.GetString("MaxTorque");
						MaxValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxTorque.ToString("N0");
						Line.Stroke = new SolidColorBrush(Color.FromArgb(255, 38, 117, 182));
						WorkoutRecording.GetInstance.DrawSummaryLine(Line, detail, 228, 943);
					} break;
			}

			// Measure and Arrange force a layout pass so that ActualWidth reflects the new caption
			// now. Otherwise it would hold the previous caption's width until the next layout
			// pass.
			AverageText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			AverageText.Arrange(new Rect(AverageText.DesiredSize));
			// Giving MaxText the same width as AverageText keeps the two value columns aligned,
			// whichever caption is longer.
			MaxText.Width = AverageText.ActualWidth;
		}


		/// <summary>
		/// Hardware key changes are ignored; this dialog reacts only to released touch points.
		/// </summary>
		public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
		{
		}


		/// <summary>
		/// Selection happens on release, so a press alone changes nothing.
		/// </summary>
		public void Press(Point p)
		{
		}

		/// <summary>
		/// Checks run in order: OK first, then tabs 4, 3, 1 and 2. A point outside all of them does
		/// nothing. Tabs 2 and 3 map to RPM and Power on a bicycle ergometer, and to Speed and
		/// Elevation otherwise.
		/// </summary>
		public void Release(Point p)
		{
			if (GuiHelper.IsPointInControl(p, OK, false))
			{
				// Done may have no subscribers, so it is raised only when a handler is attached.
				if (Done != null)
					Done(this, new EventArgs());
			}
			else if (GuiHelper.IsPointInControl(p, GSummary4, false) && GSummary4.IsVisible)
				SetDetail(WorkoutRecording.DetailToShow.Torque);
			else if (GuiHelper.IsPointInControl(p, GSummary3, false))
				SetDetail(OptionsManagement.IsBicycleErgometer ? WorkoutRecording.DetailToShow.Power : WorkoutRecording.DetailToShow.Elevation);
			else if (GuiHelper.IsPointInControl(p, GSummary1, false))
				SetDetail(WorkoutRecording.DetailToShow.HR);
			else if (GuiHelper.IsPointInControl(p, GSummary2, false))
				SetDetail(OptionsManagement.IsBicycleErgometer ? WorkoutRecording.DetailToShow.RPM : WorkoutRecording.DetailToShow.Speed);

		}

		/// <summary>
		/// Nothing is reset here. The chart keeps its last state until SetDetail is called again.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Keyboard input is ignored by this dialog.
		/// </summary>
		public void KeyboardInput(Key key, bool isDown = true)
		{
		}

		/// <summary>
		/// Returns false on every call; no back handling is done by this control.
		/// </summary>
		public bool DoGUIBack()
		{
			return false;
		}

	}

}
