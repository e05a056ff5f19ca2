/*
 * Shows a touch-driven picker that lists the files whose extension contains the current extension
 * string, found in the top level of each directory returned by CommonFunctions.GetStickPaths, and
 * reports the outcome through the AbortLoad and Done events. Reset rebuilds the file labels and
 * the drive text. Release hit-tests a released point against Abort, Ok and each file label. The
 * pressed label (bPressed) is the shared state that SelectedFile reads and that controls how the
 * OK button is labelled.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    public sealed partial class LoadOptions : UserControl, IGuiDialog
    {
        #region Attributes

        /// <summary>
        /// Label last chosen in Release; its Tag holds the FileInfo returned by SelectedFile, and
        /// null means nothing is chosen.
        /// </summary>
        private Label bPressed;
        /// <summary>
        /// Labels built by Reset, one per matching file; its count also serves as the "are any
        /// files listed" test in the language, Release and Reset logic.
        /// </summary>
        private List<Label> CurrentButtons = new List<Label>();
        /// <summary>
        /// Matched with Contains against FileInfo.Extension, which includes the leading dot, so
        /// ".opt" matches "opt".
        /// </summary>
        private string FileExtension = @"opt";
        #endregion
        public LoadOptions()
        {
            InitializeComponent();
            // Subscribes first and then calls the handler once, so the texts are set at
            // construction without waiting for a language change.
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(this.HandleLanguageChanged);
            HandleLanguageChanged(this, new EventArgs());
        }
        #region Public Functions


        public event EventHandler AbortLoad;

        public event EventHandler Done;
        #endregion

        #region IGuiDialog
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.Header.Text = Common.GuiHelper.GetString("SelectOptionsFile");
            this.Abortext.Text = Common.GuiHelper.GetString("Abort");
            // With no files listed, OK acts as a close button and is labelled "OK"; with files, it
            // asks for a selection until one exists.
            if (CurrentButtons.Count == 0)
            {
                this.OkText.Text = Common.GuiHelper.GetString("OK");
            }
            else
            {
                if (SelectedFile == null)
                {
                    this.OkText.Text = Common.GuiHelper.GetString("SelectFile");
                }
                else
                {
                    this.OkText.Text = Common.GuiHelper.GetString("OK");
                }
            }
        }

        public void Press(Point p)
        {
        }
        public FileInfo SelectedFile
        {
            get
            {
                if (bPressed == null)
                {
                    return null;
                }
                else
                {
                    return (FileInfo)bPressed.Tag;
                }
            }
            // Wraps the value in a new detached label that is not in CurrentButtons, so no list
            // entry is styled active; it only carries the FileInfo.
            set
            {
                bPressed = new Label();
                bPressed.Tag = value;
            }
        }

        /// <summary>
        /// Checks Abort first, then Ok, then the file labels. Ok with no selection aborts only when
        /// the list is empty and otherwise does nothing.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.Abort))
            {
                if (AbortLoad != null)
                {
                    AbortLoad(this, new EventArgs());
                }
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, this.Ok))
                {
                    if (SelectedFile != null)
                    {
                        if (Done != null)
                        {
                            Done(this, new EventArgs());
                        }

                    }
                    else
                    {
                        if (AbortLoad != null && CurrentButtons.Count == 0)
                        {
                            AbortLoad(this, new EventArgs());
                        }
                        // Returning here skips the label scan for a tap on Ok with no selection.
                        return;
                    }
                }
            }
            // The labels have IsHitTestVisible set to false, so a file is chosen here by geometry
            // rather than by WPF input routing.
            foreach (Label label in CurrentButtons)
            {
                if (GuiHelper.IsPointInControl(p, label))
                {
                    bPressed = label;
                    OkText.Text = Common.GuiHelper.GetString("OK");
                    OkText.FontSize = 63;
                    break;
                }
            }
            if (bPressed != null)
            {
                // Restyles every label so that only the pressed one uses sActive.
                foreach (Label label in CurrentButtons)
                {
                    if (label == bPressed)
                    {
                        label.Style = (Style)Resources["sActive"];
                    }
                    else
                    {
                        label.Style = (Style)Resources["sInactive"];
                    }
                }
            }
        }

        /// <summary>
        /// Clears all state, then rescans. The drive text collects each directory, e.g.
        /// "&lt;DriveLetter&gt; E:\, F:\, ", and the trailing separator is trimmed below.
        /// </summary>
        public void Reset()
        {
            StackFiles.Children.Clear();
            CurrentButtons.Clear();
            bPressed = null;
            string dla = "";
            Dictionary<string, DirectoryInfo> sticks = CommonFunctions.GetStickPaths();
            dla = Common.GuiHelper.GetString("DriveLetter") +" ";
            foreach (DirectoryInfo CurrentDirectory in sticks.Values)
            {
                dla += CurrentDirectory.FullName + @", ";
                foreach (FileInfo CurrentFile in CurrentDirectory.GetFiles())
                {
                    if (CurrentFile.Extension.Contains(FileExtension))
                    {
                        Label FileButton = new Label();
                        FileButton.IsHitTestVisible = false;
                        FileButton.Tag = CurrentFile;
                        FileButton.MinWidth = 300;
                        FileButton.Style = (Style)Resources["sInactive"];
                        FileButton.Height = 56;
                        FileButton.Padding = new Thickness(15, 0, 15, 0);
                        FileButton.Margin = new Thickness(20, 20, 20, 20);
                        FileButton.Foreground = Brushes.Black;
                        FileButton.FontFamily = new FontFamily("Arial");
                        FileButton.FontStretch = FontStretches.Condensed;
                        FileButton.FontSize = 30;
                        TextBlock CurrentBlock = new TextBlock();
                        CurrentBlock.MaxWidth = 500;
                        CurrentBlock.FontFamily = new FontFamily("Arial");
                        CurrentBlock.FontStretch = FontStretches.Condensed;
                        CurrentBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                        CurrentBlock.Text = CurrentFile.Name;
                        FileButton.Content = CurrentBlock;
                        StackFiles.Children.Add(FileButton);
                        CurrentButtons.Add(FileButton);
                    }
                }
            }
            // Trims the trailing ", " only when at least one directory was appended; with no
            // directories the text stays as the prefix and its space.
            if (dla.Length > 0 && sticks.Count > 0)
            {
                dla = dla.Substring(0, dla.Length - 2);
            }
            this.ExternalDriveLetter.Text = dla;
            // An empty list shows a "NoFilesFound" text and a large OK; otherwise OK is shrunk and
            // reads "SelectFile".
            if (CurrentButtons.Count == 0)
            {
                TextBlock Tt = new TextBlock();
                Tt.Margin = new Thickness(10);
                Tt.MinWidth = 400;
                Tt.MaxWidth = 500;
                Tt.FontFamily = new FontFamily("Arial");
                Tt.FontSize = 30;
                Tt.FontStretch = FontStretches.Condensed;
                Tt.TextTrimming = TextTrimming.CharacterEllipsis;
                Tt.Text = Common.GuiHelper.GetString("NoFilesFound");
                StackFiles.Children.Add(Tt);
                OkText.FontSize = 63;
                OkText.Text = Common.GuiHelper.GetString("OK");
            }
            else
            {
                OkText.FontSize = 30f;
                OkText.Text = Common.GuiHelper.GetString("SelectFile");
            }
        }
        #endregion

        private void StackFiles_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        #region Internal functions
        public void KeyboardInput(Key key, bool isDown = true)
        {

        }


        /// <summary>
        /// Switches between the "cco" and "opt" extensions and rescans immediately, so the list
        /// always matches the chosen mode.
        /// </summary>
        internal void SetMCU5(bool isMCU5)
        {
            if (isMCU5)
            {
                FileExtension = @"cco";
            }
            else
            {
                FileExtension = @"opt";
            }
            this.Reset();
        }
        #endregion

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
