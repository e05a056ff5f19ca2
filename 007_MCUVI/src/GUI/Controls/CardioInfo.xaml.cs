/*
 * Shows the heart-rate control phases of the configured device as a table and rebuilds that table
 * whenever the display language changes. The constructor subscribes the rebuild handler to the
 * language-changed event, and Init runs the same handler once directly. Each rebuild clears
 * MainGrid and writes the header and info texts. Then, for the lower and the upper phase list, it
 * adds a bold header row and one row per phase, in reverse list order, with a shaded background on
 * alternate rows. Bicycle mode hides the elevation column, and treadmill mode shows it. Release
 * raises Done when the point hits Ok; the other dialog members do nothing or return false.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for CardioInfo.xaml
    /// </summary>
    public partial class CardioInfo : UserControl, IGuiDialog
    {

        /// <summary>
        /// The arial
        /// </summary>
        FontFamily arial = new FontFamily("Arial");

        /// <summary>
        /// Initializes a new instance of the <see cref="CardioInfo" /> class.
        /// </summary>
        public CardioInfo()
        {
            // InitializeComponent has to run before the subscription, because the handler writes
            // to Header, InfoText and MainGrid, which exist only once the XAML is loaded.
            InitializeComponent();
            // The subscription makes the whole table rebuild after every language change, so all
            // strings from GuiHelper.GetString come out in the new language.
            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
            // The constructor only subscribes and builds nothing, so Init calls the handler
            // directly to fill the table once without waiting for a language change.
            GetInstance_LanguageChanged(this,EventArgs.Empty);
        }

        /// <summary>
        /// Gets the instance language changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("CardioInfo");
            // The info text key depends on the device type, so bicycle and treadmill each get
            // their own explanation.
            InfoText.Text = GuiHelper.GetString(OptionsManagement.IsBicycleErgometer ? "CardioInfoTextBicycle" : "CardioInfoText");
            // The method only appends children at the row index n, so clearing is needed first;
            // without it each rebuild would stack duplicate cells on top of the old ones. Only the
            // children are removed, and the row and column definitions from the XAML stay.
            MainGrid.Children.Clear();
            // n is the running row index shared by both sections. Each section takes one header
            // row plus one row per phase, so two lists of three phases fill rows 0 to 7.
            int n = 0;
            if (OptionsManagement.IsBicycleErgometer)
            {
                // A width of 0 collapses column 2, which only the treadmill layout uses for
                // elevation. The bicycle cells go into columns 0, 1 and 3.
                MainGrid.ColumnDefinitions[2].Width = new GridLength(0);
                List<BEHeartRateControlPhase> Phases;
                // Pass u = 0 builds the section for the lower deviation from
                // HeartRateControlPhasesToLow, and pass u = 1 builds the section for the upper
                // deviation from HeartRateControlPhasesToHigh.
                for (int u = 0; u < 2; u++)
                {
                    // No column is set on this cell, so it sits in column 0. It wraps because the
                    // localized label can be longer than the column.
                    TextBlock T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.FontWeight = FontWeights.Bold;
                    T.TextAlignment = TextAlignment.Center;
                    T.TextWrapping = TextWrapping.Wrap;
                    T.SetValue(Grid.RowProperty, n);
                    if (u == 0)
                    {
                        T.Text = GuiHelper.GetString("CardioDeviationLow");
                    }
                    else
                    {
                        T.Text = GuiHelper.GetString("CardioDeviationUp");
                    }
                    MainGrid.Children.Add(T);

                    T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.TextAlignment = TextAlignment.Center;
                    T.SetValue(Grid.ColumnProperty, 1);
                    T.SetValue(Grid.RowProperty, n);
                    T.FontWeight = FontWeights.Bold;
                    // The unit goes on a second line under the localized column name.
                    T.Text = GuiHelper.GetString("Power") + Environment.NewLine + "[W]";
                    MainGrid.Children.Add(T);

                    T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.TextAlignment = TextAlignment.Center;
                    T.SetValue(Grid.ColumnProperty, 3);
                    T.SetValue(Grid.RowProperty, n);
                    T.FontWeight = FontWeights.Bold;
                    T.Text = GuiHelper.GetString("ControlDelay") + Environment.NewLine + "[s]";
                    MainGrid.Children.Add(T);


                    // Moves past the header row so the first phase row lands directly beneath it.
                    n++;

                    Phases = u == 0 ? BEControl.HeartRateControlPhasesToLow : BEControl.HeartRateControlPhasesToHigh;
                    BEHeartRateControlPhase last = null;
                    // Walking from the last index down to 0 puts the final phase of the list at
                    // the top of its section.
                    for (int i = Phases.Count-1; i >= 0; i--)
                    {
                        // Even indices get a shaded label spanning all four columns, which gives
                        // alternating stripes. The label is added before that row's text blocks,
                        // so it is drawn beneath them.
                        if (i % 2 == 0)
                        {
                            Label L = new Label();
                            L.SetValue(Grid.RowProperty, n);
                            L.SetValue(Grid.ColumnSpanProperty, 4);
                            L.Background = (SolidColorBrush)Application.Current.Resources["BorderBrushPopups"];
                            L.Opacity = 0.5;
                            MainGrid.Children.Add(L);
                        }
                        BEHeartRateControlPhase current = Phases[i];
                        // last is the list neighbour at i - 1, not the phase shown in the previous
                        // row. It is null only for index 0.
                        if (i > 0)
                        {
                            last = Phases[i - 1];
                        }
                        else
                        {
                            last = null;
                        }
                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.FontStretch = FontStretches.Condensed;
                        T.FontSize = 20;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        // The top row of a section uses the neighbour's difference, not its own,
                        // and shows it as an upper bound.
                        if (i == Phases.Count - 1)
                        {
                            T.Text = "< " + Math.Abs(last.HeartRateDifference);
                        }
                        else
                        {
                            // As a worked example, take absolute differences 20, 10, 5 at indices
                            // 0, 1, 2. Index 2 shows "< 10". Index 1 shows "11 ... 20", where the
                            // lower end is one more than its own 10. Index 0 has no neighbour and
                            // shows "> 20".
                            T.Text = last == null ? "> " + Math.Abs(current.HeartRateDifference) : (Math.Abs(current.HeartRateDifference) + 1).ToString() + " ... " + Math.Abs(last.HeartRateDifference);
                        }
                        T.SetValue(Grid.RowProperty, n);
                        MainGrid.Children.Add(T);

                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.FontStretch = FontStretches.Condensed;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        T.FontSize = 20;
                        // The power change is formatted in watts through GetValueString, matching
                        // the "[W]" header.
                        T.Text = current.PowerChange.GetValueString(PowerValue.PowerUnitEnum.W);
                        T.SetValue(Grid.RowProperty, n);
                        T.SetValue(Grid.ColumnProperty, 1);
                        MainGrid.Children.Add(T);

                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.FontStretch = FontStretches.Condensed;
                        T.FontSize = 20;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        // The delay uses the default ToString with no unit appended, since the
                        // header already carries "[s]".
                        T.Text = current.ControlDelay.ToString();
                        T.SetValue(Grid.RowProperty, n);
                        T.SetValue(Grid.ColumnProperty, 3);
                        MainGrid.Children.Add(T);


                        // Each phase takes exactly one row.
                        n++;
                    }
                }
            }
            else
            {
                // The width is set back to 150 here because an earlier bicycle rebuild may have
                // collapsed this column to 0.
                MainGrid.ColumnDefinitions[2].Width = new GridLength(150);
                List<RMHeartRateControlPhase> Phases;
                for (int u = 0; u < 2; u++)
                {
                    TextBlock T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.FontWeight = FontWeights.Bold;
                    T.TextAlignment = TextAlignment.Center;
                    T.TextWrapping = TextWrapping.Wrap;
                    T.SetValue(Grid.RowProperty, n);
                    if (u == 0)
                    {
                        T.Text = GuiHelper.GetString("CardioDeviationLow");
                    }
                    else
                    {
                        T.Text = GuiHelper.GetString("CardioDeviationUp");
                    }
                    MainGrid.Children.Add(T);

                    T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.TextAlignment = TextAlignment.Center;
                    T.SetValue(Grid.ColumnProperty, 1);
                    T.SetValue(Grid.RowProperty, n);
                    T.FontWeight = FontWeights.Bold;
                    // The treadmill headers use all four columns: range, speed, elevation and
                    // delay.
                    T.Text = GuiHelper.GetString("Speed") + Environment.NewLine + "[km/h]";
                    MainGrid.Children.Add(T);

                    T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.TextAlignment = TextAlignment.Center;
                    T.FontSize = 20;
                    T.SetValue(Grid.ColumnProperty, 2);
                    T.SetValue(Grid.RowProperty, n);
                    T.FontWeight = FontWeights.Bold;
                    T.Text = GuiHelper.GetString("Elevation") + Environment.NewLine + "[%]";
                    MainGrid.Children.Add(T);

                    T = new TextBlock();
                    T.FontFamily = arial;
                    T.FontStretch = FontStretches.Condensed;
                    T.FontSize = 20;
                    T.HorizontalAlignment = HorizontalAlignment.Center;
                    T.VerticalAlignment = VerticalAlignment.Center;
                    T.TextAlignment = TextAlignment.Center;
                    T.SetValue(Grid.ColumnProperty, 3);
                    T.SetValue(Grid.RowProperty, n);
                    T.FontWeight = FontWeights.Bold;
                    T.Text = GuiHelper.GetString("ControlDelay") + Environment.NewLine + "[s]";
                    MainGrid.Children.Add(T);


                    n++;

                    // Same list choice as the bicycle branch, with the treadmill phase lists.
                    Phases = u == 0 ? RMControl.HeartRateControlPhasesToLow : RMControl.HeartRateControlPhasesToHigh;
                    RMHeartRateControlPhase last = null;
                    // The same reverse order, striping and range text rules as the bicycle loop
                    // apply here.
                    for (int i = Phases.Count-1; i >= 0; i--)
                    {
                        if (i % 2 == 0)
                        {
                            Label L = new Label();
                            L.SetValue(Grid.RowProperty, n);
                            L.SetValue(Grid.ColumnSpanProperty, 4);
                            L.Background = (SolidColorBrush)Application.Current.Resources["BorderBrushPopups"];
                            L.Opacity = 0.5;
                            MainGrid.Children.Add(L);
                        }
                        RMHeartRateControlPhase current = Phases[i];
                        if (i > 0)
                        {
                            last = Phases[i - 1];
                        }
                        else
                        {
                            last = null;
                        }
                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.FontStretch = FontStretches.Condensed;
                        T.FontSize = 20;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        if (i == Phases.Count - 1)
                        {
                            T.Text = "< " + Math.Abs(last.HeartRateDifference);
                        }
                        else
                        {
                            // Using the same example of absolute differences 20, 10, 5, the rows
                            // read "< 10", "11 ... 20" and "> 20" from top to bottom.
                            T.Text = last == null ? "> " + Math.Abs(current.HeartRateDifference) : (Math.Abs(current.HeartRateDifference) + 1).ToString() + " ... " + Math.Abs(last.HeartRateDifference);
                        }
                        T.SetValue(Grid.RowProperty, n);
                        MainGrid.Children.Add(T);

                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.FontStretch = FontStretches.Condensed;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        T.FontSize = 20;
                        // Multiplying by 3.6 turns metres per second into the km/h shown in the
                        // header. For example, 0.5 becomes 1.8 and is shown as "1.8". N1 gives one
                        // decimal with the current culture's separator.
                        T.Text = (current.SpeedChange * 3.6).ToString("N1");
                        T.SetValue(Grid.RowProperty, n);
                        T.SetValue(Grid.ColumnProperty, 1);
                        MainGrid.Children.Add(T);

                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.FontStretch = FontStretches.Condensed;
                        T.FontSize = 20;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        // The elevation change is shown with one decimal under the "[%]" header,
                        // with no conversion.
                        T.Text = current.ElevationChange.ToString("N1");
                        T.SetValue(Grid.RowProperty, n);
                        T.SetValue(Grid.ColumnProperty, 2);
                        MainGrid.Children.Add(T);

                        T = new TextBlock();
                        T.FontFamily = arial;
                        T.FontStretch = FontStretches.Condensed;
                        T.FontSize = 20;
                        T.HorizontalAlignment = HorizontalAlignment.Center;
                        T.VerticalAlignment = VerticalAlignment.Center;
                        // The delay is formatted the same way as in the bicycle branch.
                        T.Text = current.ControlDelay.ToString();
                        T.SetValue(Grid.RowProperty, n);
                        T.SetValue(Grid.ColumnProperty, 3);
                        MainGrid.Children.Add(T);


                        // Advances to the next row, so the upper section's header follows directly
                        // after the lower section's last phase.
                        n++;
                    }
                }
            }
        }


        /// <summary>
        /// Occurs when [done].
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// Does the gui back.
        /// </summary>
        /// <returns></returns>
        public bool DoGUIBack()
        {
            // Always returns false; the control does no back handling of its own.
            return false;
        }

        /// <summary>
        /// Externals the keys changed.
        /// </summary>
        /// <param name="er">The <see cref="KeyboardKeyChangedEventArgs"/> instance containing the event data.</param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Handles the language changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Keyboards the input.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isDown">if set to <c>true</c> [is down].</param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Presses the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// Releases the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        public void Release(Point p)
        {
            // Press does nothing, so the dialog closes only when a release lands inside the Ok
            // control. Releases anywhere else are ignored.
            if (GuiHelper.IsPointInControl(p, Ok))
            {
                // The null-conditional call lets a release on Ok pass quietly when nothing has
                // subscribed to Done.
                Done?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
        }
    }
}
