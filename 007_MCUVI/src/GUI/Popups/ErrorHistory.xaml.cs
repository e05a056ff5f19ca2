/*
 * Shows the error history in a popup. When IsParaControl(false) is true, LoadErrors shows a
 * waiting text, reads the log of the active MSR interface on a background task and posts the text
 * back through the dispatcher. Otherwise it shows the local Logger error log at once. The OK
 * button raises Done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System.Threading.Tasks;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Simulation;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for ErrorHistory.xaml
    /// </summary>
    public partial class ErrorHistory : UserControl, IGuiDialog
    {
        #region Construction and Destruction
        public ErrorHistory()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Leaves the touch event unhandled so it keeps routing to other handlers.
        /// </summary>
        private void MyErrorHistory_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }


        /// <summary>
        /// Loads the Errors and shows it on screen
        /// </summary>
        public void LoadErrors()
        {
            if (OptionsManagement.GetInstance.IsParaControl(false))
            {
                MyErrorHistory.Text = GuiHelper.GetString("PleaseWaitWhileLoadingErrors");

                // Reading a remote or controller log runs off the UI thread; the waiting text
                // stays until the result is posted.
                Task.Run(() =>
                {
                    // If none of the branches below matches, the text box is set to this empty
                    // string.
                    string logs = "";

                    // Checks run in order and the first match wins, so the DIPSW1 test is reached
                    // before the MCU5 test.
                    if (MSRInterface.GetInstance is MSRSimulation)
                    {
                        logs = GuiHelper.GetString("NoErrorHistoryOnSimulation");
                    }
                    else if (MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                    {
                        logs = Logic.Control.MSR.Remote.MSRRemote.Instance.GetErrorHistory();
                    }
                    else if (MSRInterface.GetInstance is MSRInterface && ((MSRInterface)MSRInterface.GetInstance).CurrentQuickStopAndEStop.DIPSW1)
                    {
                        logs = GuiHelper.GetString("NoErrorHistoryOnLT");
                    }
                    else if (MSRInterface.GetInstance is MSRMCU5 && !MSRMCU5.Instance.GetErrorLog(out logs))
                    {
                        logs = GuiHelper.GetString("NoErrorHistoryOnMCU5");
                    }

                    // The text box may only be set on the UI thread, so the result is handed to
                    // the dispatcher.
                    this.Dispatcher.InvokeAsync(new Func<Task>(async () =>
                    {
                        MyErrorHistory.Text = logs;
                    }));

                });
            }
            else
            {
                MyErrorHistory.Text = Logger.Instance.GetErrorLog();
            }
        }
        #endregion
        #region IGuiDialog
        #region public events
        public event EventHandler Done;
        #endregion
        #region public interface
        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.HistoryHeader.Text = GuiHelper.GetString("ErrorHistoryFull");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        /// <summary>
        /// Only the OK button reacts, and it raises Done.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.ErrorHistoryOK, false))
            {
                Done?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
        }
        #endregion
        #endregion
    }
}
