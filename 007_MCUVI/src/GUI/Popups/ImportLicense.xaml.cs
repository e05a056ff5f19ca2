/*
 * Imports license options found in clipboard text. DoSearch reads the clipboard and scans it on a
 * worker task, then builds one bordered entry per found license file on the Dispatcher. Tapping a
 * valid entry highlights it, fills SelectedImports with its options and lists each beside the
 * device's current value. Tapping an invalid entry only shows a message naming the serial it
 * belongs to. Import writes the selected options on a worker task and then shows ResultView.
 * ImportDone is raised from Abort or from the result button so the host can close the dialog.
 * Reset clears the view and starts a new scan.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.License;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für ImportLicense.xaml
    /// </summary>
    public partial class ImportLicense : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised from Done at any time, or from DoneSuccess once ResultView is visible; it carries
        /// no result.
        /// </summary>
        public event EventHandler ImportDone;

        /// <summary>
        /// Result of the latest scan, keyed by license file and serial; assigned on a worker thread
        /// in DoSearch and read on the UI thread in B_PreviewMouseDown. It stays null until the
        /// first scan finishes.
        /// </summary>
        Dictionary<LicenseFileAndSerial, List<Option>> FoundLicenses;

        /// <summary>
        /// Border colour of unselected entries; the selected entry gets GuiHelper.BrushSpeed
        /// instead.
        /// </summary>
        SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));

        /// <summary>
        /// Options of the currently selected license; rebuilt on each selection and passed
        /// unchanged to the import.
        /// </summary>
        List<Option> SelectedImports = new List<Option>();

        public ImportLicense()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("ImportLicense");
            tScan.Text = GuiHelper.GetString("Scan");
            FoundText.Text = GuiHelper.GetString("FoundLicenses");
            KeyHeader.Text = GuiHelper.GetString("OptionsToChange");
            LoadLogoText.Text = GuiHelper.GetString("Import");
            DoneText.Text = GuiHelper.GetString("Abort");
            ShowImportDetails.Text = GuiHelper.GetString("ShowImportDetails");
            AttentionChangedValues.Text = GuiHelper.GetString("AttentionValuesChanged");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // DoneSuccess counts only while the result view is shown.
            if (GuiHelper.IsPointInControl(p, DoneSuccess) && ResultView.Visibility == Visibility.Visible)
            {
                ImportDone?.Invoke(this, new EventArgs());
            }

            if (GuiHelper.IsPointInControl(p, Scan))
            {
                DoSearch();
            }
            if (GuiHelper.IsPointInControl(p, ShowDetails))
            {
                ShowDetails.Visibility = Visibility.Collapsed;
                StackLicenseDetail.Visibility = Visibility.Visible;
            }

            if (GuiHelper.IsPointInControl(p, Done))
            {
                ImportDone?.Invoke(this, new EventArgs());
            }
            // The IsVisible check and the collapse that follows keep repeated taps from starting a
            // second import.
            if (GuiHelper.IsPointInControl(p, DoImport) && DoImport.IsVisible)
            {
                DoImport.Visibility = Visibility.Collapsed;
                Task.Run(async () =>
                {
                    try
                    {
                        // Order matters: manufacturer options are set first, then each option is
                        // replaced, then everything is saved once; an exception in any step skips
                        // the remaining steps and shows the failure text.
                        await OptionsManagement.GetInstance.SetManufacturerOptions(SelectedImports);
                        foreach (var option in SelectedImports)
                        {
                            OptionsManagement.GetInstance.ReplaceOptionFromLicense(option);
                        }
                        OptionsManagement.GetInstance.Save(false);
                        Dispatcher.Invoke(() =>
                        {
                            ImportResultText.Text = "Import successful";
                        });
                    }
                    catch (Exception)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ImportResultText.Text = "Import failed";
                        });
                    }
                    // Runs after both the success and the failure path, so the result view always
                    // appears.
                    Dispatcher.Invoke(() =>
                    {
                        ResultView.Visibility = Visibility.Visible;
                    });

                });
            }
        }

        private void DoSearch()
        {
            FoundText.Text = GuiHelper.GetString("SearchingForLicense");
            // The clipboard is read before Task.Run because WPF clipboard access needs an STA
            // thread, which a thread-pool task is not.
            var clip = Clipboard.GetText();
            Task.Run(() =>
            {
                FoundLicenses = License.ScanForLicenses(clip);

                var t = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
                this.Dispatcher.InvokeAsync(() =>
                {
                    // Entries from the previous scan are removed first; an empty result shows
                    // "NoValidLicensesFound" and adds no entries.
                    DetectedKeys.Children.Clear();
                    if (FoundLicenses.Count > 0)
                        FoundText.Text = GuiHelper.GetString("FoundLicenses");
                    else FoundText.Text = GuiHelper.GetString("NoValidLicensesFound");

                    foreach (var fileAndSerial in FoundLicenses.Keys)
                    {
                        var b = new Border();
                        b.BorderBrush = BrushInactive;

                        b.Background = Brushes.White;
                        // Licenses not valid for this device get a tinted background but are still
                        // listed.
                        if (!fileAndSerial.isValidForDevice)
                        {
                            b.Background = new SolidColorBrush(Color.FromArgb(119, 238, 223, 223));
                        }
                        b.BorderThickness = new Thickness(5);
                        b.MinHeight = 60;
                        b.Margin = new Thickness(10, 5, 10, 5);
                        // The key stored in Tag lets B_PreviewMouseDown look up the license's
                        // options in FoundLicenses.
                        b.Tag = fileAndSerial;
                        b.CornerRadius = new CornerRadius(3);

                        var t2 = new TextBlock();
                        t2.MinWidth = 120;
                        t2.FontWeight = FontWeights.SemiBold;
                        t2.FontFamily = new FontFamily("Arial");
                        t2.FontStretch = FontStretches.Condensed;
                        t2.FontSize = 20;
                        t2.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        t2.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        t2.TextAlignment = TextAlignment.Center;
                        t2.Text = fileAndSerial.File;
                        t2.Tag = fileAndSerial;
                        t2.Padding = new Thickness(5);
                        t2.Margin = new Thickness(0);
                        // Only valid entries get the selection handler; an invalid one shows a
                        // popup message with the serial it was issued for and selects nothing.
                        if (fileAndSerial.isValidForDevice)
                            b.PreviewMouseDown += B_PreviewMouseDown;
                        else
                            b.PreviewMouseDown += (s, e) =>
                            {
                                MainWindow.AddPopupMessage(GuiHelper.GetString("LicenceForOtherSerial") + " " + fileAndSerial.Serial, 5, false);
                            };

                        var g = new Grid();
                        g.Children.Add(t2);
                        g.HorizontalAlignment = HorizontalAlignment.Stretch;
                        g.VerticalAlignment = VerticalAlignment.Stretch;
                        b.Child = g;

                        DetectedKeys.Children.Add(b);
                    }


                });
            });
        }

        /// <summary>
        /// Resets every border to the inactive brush before highlighting the sender, so only one
        /// entry is marked. It then clears the option list and SelectedImports and adds a header
        /// line. Next it adds one LicenseOptionLine per option, paired with the device option of
        /// the same number and type.
        /// </summary>
        private void B_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            foreach (Border b in DetectedKeys.Children)
            {
                b.BorderBrush = BrushInactive;
            }
            (sender as Border).BorderBrush = GuiHelper.BrushSpeed;

            OptionsToChange.Children.Clear();
            StringBuilder sb = new StringBuilder();
            SelectedImports.Clear();
            var lo = new GUI.Controls.LicenseOptionLine();
            lo.SetHeaderTexts();
            lo.Margin = new Thickness(5);
            OptionsToChange.Children.Add(lo);
            
            // The warning is shown only when the chosen license reports that values were changed
            // because they were out of range.
            this.AttentionChangedValues.Visibility = ((sender as Border).Tag as LicenseFileAndSerial).ValuesChangedBecauseOutOfRange ? Visibility.Visible : Visibility.Collapsed;


            foreach (var option in FoundLicenses[(sender as Border).Tag as LicenseFileAndSerial])
            {
                SelectedImports.Add(option);

                sb.Append(((UInt16)option.OptionNumber).ToString("000") + ":\t");
                var org = OptionsManagement.GetInstance.GetOption(option.OptionNumber, option.GetType());
                // A thrown mismatch stops the loop part-way, leaving SelectedImports and the
                // displayed list only partly filled.
                if (org.GetType() != option.GetType()) throw new Exception("type mismatch");

                var ol = new GUI.Controls.LicenseOptionLine();
                ol.SetOption(option, org);

                ol.Margin = new Thickness(5);
                OptionsToChange.Children.Add(ol);
            }
            // Details and Import appear only after a selection; the detail list itself stays
            // collapsed until ShowDetails is tapped.
            ShowDetails.Visibility = Visibility.Visible;
            DoImport.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Restores the initial view and immediately rescans the clipboard; FoundLicenses is
        /// replaced by that scan, while SelectedImports keeps its contents until the next
        /// selection.
        /// </summary>
        public void Reset()
        {
            FoundText.Text = GuiHelper.GetString("FoundLicenses");
            StackLicenseDetail.Visibility = Visibility.Collapsed;
            ShowDetails.Visibility = Visibility.Collapsed;
            DoImport.Visibility = Visibility.Collapsed;
            ResultView.Visibility = Visibility.Collapsed;
            StackLicenseDetail.Visibility = Visibility.Collapsed;
            OptionsToChange.Children.Clear();
            DetectedKeys.Children.Clear();
            ImportResultText.Text = "";
            DoSearch();
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
