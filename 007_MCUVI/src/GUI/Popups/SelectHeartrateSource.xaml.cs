using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using System.Collections.Concurrent;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System.Threading.Tasks;
using System.Threading;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;

namespace MCU_VI.GUI.Popups
{
    public sealed partial class SelectHeartrateSource : UserControl, IGuiDialog
    {
        public enum FollowUpAction
        {
            TorqueBE,PowerBE, Quickstart,Cardio, Profile, Nothing, PopUp, PowerRM
        };
        public FollowUpAction MyFollowUpAction = FollowUpAction.PopUp;
        private HeartRateSender MyselectedSender;
        private HeartRateSender selectedSender
        {
            get { return MyselectedSender; }
            set
            {
                MyselectedSender = value;
            }
        }
        private List<HeartRateSender> MyCurrentSenders= new List<HeartRateSender>();

        public SelectHeartrateSource()
        {
            InitializeComponent();
            FiveKHz.Pressed += FiveKHz_Pressed;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HeartRateManager.Instance.DevicesChanged += Instance_DevicesChanged;
            FiveKHz.SetFiveKHz();
            
            // Slot 0 stays null so that MyCurrentSenders lines up index for index with
            // MyOptions.Children, whose first child is the FiveKHz line from the markup. Every
            // loop over senders starts at 1 to keep this slot, and Press maps a row index straight
            // to a child index.
            MyCurrentSenders.Insert(0, null);
            ActView(false);
            HandleLanguageChanged(this, new EventArgs());
            
        }

        private void FiveKHz_Pressed(object sender, EventArgs e)
        {
            // FiveKHz is itself one of the children, so it is cleared here along with the others
            // and then selected again.
            foreach (var c in MyOptions.Children)
            {
                (c as SelectHeartRateLine).IsSelected = false;
            }

            FiveKHz.IsSelected = true;
        }

        void Instance_DevicesChanged(object sender, EventArgs e)
        {
            ActView(false);
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            ActView(false);
            OkText.Text = GuiHelper.GetString("OK");
            HeaderSelectHR.Text = GuiHelper.GetString("HeaderSelectHR");
            CurrentHR.Text = GuiHelper.GetString("HeartRate");
            FixedIDText.Text = GuiHelper.GetString("FixedID");
            SelectOneOfList.Text = GuiHelper.GetString("SelectHRSender");
        }

        public void SetViewActive(bool active)
        {
            // A remote MSR forwards the scan request. Otherwise only a local BLED112 sensor
            // instance is switched, and any other manager is left alone.
            if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Remote.MSRRemote)
            {
                
                ((MCU_VI.Logic.Control.MSR.Remote.MSRRemote)MSRInterface.GetInstance).Update_DoHRScan(active);
            }
            else if (MCU_VI.Logic.HeartRate.HeartRateManager.ActiveInstance is MCU_VI.Logic.HeartRate.BLED112.BLED112_API)
            {
                MCU_VI.Logic.HeartRate.BLED112.BLED112_API.Instance(MCU_VI.Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor).DoScan = active;
            }
        }

        public event EventHandler Done;
        public void ActView(bool selectAccordingToOptions)
        {
            // DevicesChanged can be raised off the UI thread. The call is re-queued on the
            // dispatcher and returns before the view is updated.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { ActView(selectAccordingToOptions); });

            }
            else
            {
                // The same lock is taken in Press, so a touch never walks the two lists while they
                // are being rebuilt.
                lock (this)
                {
                    Dictionary<string, HeartRateSender> d = HeartRateManager.Instance.DevicesInRange;
                    for (int i = 1; i < MyCurrentSenders.Count; i++)
                    {
                        // DevicesInRange is keyed by address. A sender that has dropped out of
                        // range loses its line and its list entry.
                        if (!d.ContainsKey(MyCurrentSenders[i].Address))
                        {
                            bool b = false;
                            for (int j = 0; j < MyOptions.Children.Count; j++)
                            {
                                if ((MyOptions.Children[j] as SelectHeartRateLine).MySender != null && (MyOptions.Children[j] as SelectHeartRateLine).MySender.Address == MyCurrentSenders[i].Address)
                                {
                                    (MyOptions.Children[j] as SelectHeartRateLine).DisposeSender();
                                    MyOptions.Children.RemoveAt(j);
                                    b = true;
                                    break;
                                }
                            }
                            MyCurrentSenders.RemoveAt(i);
                            // Steps back after the removal so the entry that moved into slot i is
                            // still checked.
                            i--;

                        }

                    }
                    var fKHzss = false;
                    foreach (var e in d.Values)
                    {
                        var found = false;

                        for (int i = 1; i < MyCurrentSenders.Count; i++)
                        {
                            var t = MyCurrentSenders[i];
                            if (t != null)
                            {
                                if (t.Address == e.Address)
                                {
                                    // A sender with a known address is replaced by the fresh
                                    // object, and the matching line and selectedSender are moved
                                    // to it. That keeps later address comparisons working on the
                                    // current instance.
                                    MyCurrentSenders[i] = e;
                                    found = true;
                                    bool a = false;

                                    if (selectedSender != null && e.Address == selectedSender.Address)
                                    {
                                        selectedSender = e;
                                        // Marks that the previous selection is still in range, so
                                        // the fallback below does not overwrite it.
                                        fKHzss= true;
                                    }
                                    foreach (SelectHeartRateLine sl in MyOptions.Children)
                                    {
                                        if (sl.MySender != null && sl.MySender.Address == e.Address)
                                        {
                                            a = true;
                                            sl.ActSender(e);
                                        }

                                    }
                                    if (!a)
                                    {
                                        SelectHeartRateLine sl = new SelectHeartRateLine();
                                        sl.SetSender(e);
                                        sl.Margin = new Thickness(5, 5, 0, 0);
                                        sl.HorizontalAlignment = HorizontalAlignment.Left;
                                        sl.VerticalAlignment = VerticalAlignment.Top;
                                        MyOptions.Children.Add(sl);
                                       
                                    }

                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            SelectHeartRateLine sl = new SelectHeartRateLine();
                            sl.Pressed += SLine_Pressed;
                            // New senders are appended to both lists in the same order, which
                            // keeps the index alignment Press relies on.
                            MyCurrentSenders.Add(e);
                            sl.SetSender(e);
                            sl.Margin = new Thickness(5, 5, 0, 0);
                            sl.HorizontalAlignment = HorizontalAlignment.Left;
                            sl.VerticalAlignment = VerticalAlignment.Top;
                            MyOptions.Children.Add(sl);

                            if (selectedSender != null && e.Address == selectedSender.Address)
                            {
                                selectedSender = e;
                                fKHzss= true;
                                break;
                            }

                        }

                    }
                    bool fKHzselected = false;
                    if (selectAccordingToOptions)
                    {
                        HeartRateSender sourcesender = HeartRateManager.Instance.GetSource();
                        // Clears every line except the one for the current source. When there is
                        // no source, every line is cleared, including FiveKHz.
                        foreach (SelectHeartRateLine sl in MyOptions.Children)
                        {
                            if ((sourcesender == null || sl.MySender == null || sl.MySender.Address != sourcesender.Address))
                            {
                                sl.IsSelected = false;
                            }
                        }
                        if (HeartRateManager.Instance.GetSource() != null)
                        {
                            foreach (SelectHeartRateLine sl in MyOptions.Children)
                            {
                                if (sl.MySender != null && sl.MySender.Address == HeartRateManager.Instance.GetSource().Address)
                                {
                                    sl.IsSelected = true;
                                    selectedSender = sl.MySender;
                                    fKHzselected = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            OptionSelection sel = (OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection));
                            // With no live source, the stored setting decides. Auto selects the 5
                            // kHz line.
                            if (sel.SelectedIndex == OptionsManagement.HR_213_AUTO_HR)
                            {
                                FiveKHz.IsSelected = true;
                                selectedSender = null;
                                fKHzselected = true;
                            }
                            else
                            {
                                foreach (SelectHeartRateLine sl in MyOptions.Children)
                                {
                                    if (sl.MySender != null)
                                    {
                                        string val = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value;
                                        // Fixed ID matches by substring of DisplayName. The empty
                                        // check matters because an empty string would match every
                                        // name. If several lines match, all are marked and the
                                        // last one becomes selectedSender.
                                        if (sel.SelectedIndex == OptionsManagement.HR_213_FIXEDID && val != "" && sl.MySender.DisplayName.Contains(val))
                                        {
                                            sl.IsSelected = true;
                                            selectedSender = sl.MySender;
                                            fKHzselected = true;

                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When nothing was kept or restored, the first child is selected. That child
                    // is the FiveKHz line declared in the markup, so the result is the 5 kHz
                    // receiver with no sender.
                    if (!fKHzss && !fKHzselected)
                    {
                        if (MyOptions.Children.Count > 0)
                        {
                            (MyOptions.Children[0] as SelectHeartRateLine).IsSelected = true;
                            FiveKHz.IsSelected = true;
                            selectedSender = null;
                        }
                    }

                }
            }

        }

        private void SLine_Pressed(object sender, EventArgs e)
        {
            // Picking a sender line ends any 5 kHz choice, so exactly one option is marked.
            FiveKHz.IsSelected = false;
            SelectHeartRateLine s = (SelectHeartRateLine)sender;
            foreach (SelectHeartRateLine sl in MyOptions.Children)
            {
                if (sl != s)
                {
                    sl.IsSelected = false;
                }
            }
            s.IsSelected = true;
            selectedSender = s.MySender;
        }
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) { }

        public void Press(Point p)
        {
            

            if (FiveKHz.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, FiveKHz))
            {
                foreach (var c in MyOptions.Children)
                {
                    (c as SelectHeartRateLine).IsSelected = false;
                }

                FiveKHz.IsSelected = true;
            }

            if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                lock (GuiHelper.HoverElementLock)
                    GuiHelper.HoverElement.Visibility = Visibility.Collapsed;
            }

            if (GuiHelper.IsPointInControl(p, MyOptions))
            {
                Point relative = new Point(0, 0);
                Point absolute = MyOptions.TransformToVisual(App.Current.MainWindow).Transform(relative);
                absolute.X = absolute.X / GuiHelper.ScaleFactor;
                absolute.Y = absolute.Y / GuiHelper.ScaleFactor;
                // Rows are taken as 67 units high, in coordinates divided by ScaleFactor. For
                // example, with the list top at 100 and FiveKHz visible, the row at index 0 covers
                // p.Y below 167 and index 1 covers below 234.
                int y = (int)absolute.Y+(FiveKHz.Visibility == Visibility.Visible?67:0) ;
                foreach (var c in MyOptions.Children)
                {
                    (c as SelectHeartRateLine).IsSelected = false;
                }

                lock (this)
                    for (int i = 0; i < MyCurrentSenders.Count; i++)
                    {
                        // The first row whose lower edge lies below the touch point wins. Index 0
                        // gives a null selectedSender, which is the FiveKHz slot.
                        if (p.Y < y)
                        {
                            selectedSender = MyCurrentSenders[i];
                            (MyOptions.Children[i] as SelectHeartRateLine).IsSelected = true;
                            (MyOptions.Children[i] as SelectHeartRateLine).Release(p);
                            return;
                        }
                        y += 67;
                    }
            }
        }

        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Without))
            {
                Task.Run(async delegate
                {
                    // The source is set off the UI thread, and Done is raised without waiting for
                    // it.
                    HeartRateManager.Instance.SetSource(null, true);
                });
                if (Done != null)
                    Done(this, new EventArgs());
            }
            else
            if (GuiHelper.IsPointInControl(p, Ok))
            {
                if (FiveKHz.IsSelected)
                {
                    bool saveOptions = false;
                    // The stored settings are reset to auto with an empty ID. They are saved only
                    // if one of them actually changed, which avoids a needless write.
                    if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex != OptionsManagement.HR_213_AUTO_HR)
                    {
                        saveOptions = true;
                        ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex = OptionsManagement.HR_213_AUTO_HR;
                    }
                    if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value != "")
                    {
                        saveOptions = true;
                        ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value = "";
                    }
                    Task.Run(async delegate
                    {
                        HeartRateManager.Instance.SetSource(null, true);
                    });
                    if (saveOptions)
                    {
                        OptionsManagement.GetInstance.Save(false);
                    }
                    if (Done != null)
                        Done(this, new EventArgs());
                   
                    return;
                }
                // With neither 5 kHz nor a sender chosen, OK does nothing and the dialog stays
                // open.
                if (selectedSender == null)
                {
                    return;
                }

                Task.Run(async delegate
                {
                    HeartRateManager.Instance.SetSource(selectedSender, true);
                });
                var id = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value;
                // A stored fixed ID that does not match the chosen sender's name is reset to auto
                // and cleared. This stops a later restore from selecting a different belt.
                if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_FIXEDID
                    && id != null && id != "")
                {
                    foreach (SelectHeartRateLine sl in MyOptions.Children)
                    {
                        if (sl.MySender != null && sl.IsSelected && !sl.MySender.DisplayName.Contains(id))
                        {
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDString_214, typeof(OptionString))).Value = "";
                            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex = OptionsManagement.HR_213_AUTO_HR;
                            OptionsManagement.GetInstance.Save(false);
                        }
                    }
                }
                
                if (Done != null)
                    Done(this, new EventArgs());
            }

        }

        public void Reset()
        {
            // Rebuilds the list and restores the selection from the live source or, failing that,
            // from the stored options.
            ActView(true);
        }

#if LEGACY_VERSION // a UWP pointer handler nothing hooks
        private void MyOptions_PointerPressed(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            e.Handled = false;
        }
#endif

        #region IGuiDialog Members

        internal void KeyboardInput(Key key)
        {
        }

        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {

        }

        

        #endregion

        private void MyOptions_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        #region IGuiDialog Members


        public bool DoGUIBack()
        {
            // Going back always leaves the follow-up as PopUp and reports the back action as
            // handled.
            MyFollowUpAction = FollowUpAction.PopUp;
            if (Done != null)
                Done(this, new EventArgs());
            return true;
        }

        #endregion
    }
}
