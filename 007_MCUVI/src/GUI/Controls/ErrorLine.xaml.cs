/*
 * Draws one status line for a running machine error or service warning: an icon, the short code, a
 * localized text, a pulsing border that is red for errors and orange for warnings, and optional
 * reset and countdown hints. Callers set the error through one of two SetError overloads, and the
 * stored error lets a language change redraw it. Taps on the details or reset areas raise
 * ShowDetails or TryResetError. The caller then reports back through SetResetResult, while
 * FIStateChanged events from the active MSRInterface instance can report the result of an E152
 * reset directly. Handlers called from other threads are queued onto the dispatcher before they
 * touch any control.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ErrorLine.xaml
    /// </summary>
    public sealed partial class ErrorLine : UserControl, MCU_VI.GUI.IGuiDialog
    {
        /// <summary>
        /// True for errors and false for service warnings. It picks the border colour and is kept
        /// so that a language change redraws the line in the same style.
        /// </summary>
        bool IsError = true;

        /// <summary>
        /// These are the target colours for the first animation of the ExtAnimation storyboard;
        /// SetError writes one of them into its To value.
        /// </summary>
        private System.Windows.Media.Color red = System.Windows.Media.Color.FromArgb(255, 234, 99, 29);
        private System.Windows.Media.Color orange = System.Windows.Media.Color.FromArgb(255, 249, 168, 0);

	    public ErrorLine()
        {
            InitializeComponent();
			MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged+=new EventHandler(HandleLanguageChanged);
			HandleLanguageChanged(this,new System.EventArgs());
			MCU_VI.Logic.Control.MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
			// Calling the handler with no old instance attaches FIStateChanged to the instance
			// that is active now; later switches move the subscription through the same handler.
			MSRInterface_ActiveInstanceChanged(null, new Logic.Control.MSRInterface.EventArgsInstanceChanged(null, Logic.Control.MSRInterface.GetInstance));
			((Storyboard)((UserControl)this).Resources["ExtAnimation"]).Begin((FrameworkElement)this.MyExtBorder, true);
		}

		private void MSRInterface_ActiveInstanceChanged(object sender, Logic.Control.MSRInterface.EventArgsInstanceChanged e)
		{
			// The old instance is null only on this first call. The new instance is dereferenced
			// without a check, so it has to be non-null.
			if (e.OldInstance != null)
			{
				e.OldInstance.FIStateChanged -= GetInstance_FIStateChanged;
			}
			e.NewInstance.FIStateChanged += GetInstance_FIStateChanged;
		}

		private void GetInstance_SecondTimer(object sender, Common.ClockGenerator.EventArgsCallback e)
		{
			// The update is queued on the dispatcher so that NextTry is only changed on the UI
			// thread, whatever thread raises the timer event.
			this.Dispatcher.InvokeAsync(new Action(() =>
			{
				int t = MCU_VI.Logic.Service.ErrorManagement.GetInstance.GetAutoResetTime(CurrentError);
				// Both -1 and int.MaxValue mean there is no countdown to show. For t = 12 the line
				// reads "(<NextTryIn text>: 12 s)".
				if (t != -1 && t != int.MaxValue)
				{
					NextTry.Text = "(" + Common.GuiHelper.GetString("NextTryIn") + ": " + t + " s)";
					NextTry.Visibility = Visibility.Visible;
				}
				else
				{
					NextTry.Visibility = Visibility.Collapsed;
				}
			}), System.Windows.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// While an MCU5 error is shown, this holds E999_MCU5_Error and the MCU5 value itself sits
		/// in CurrentErrorMCU5. Before any SetError call it holds the enum's default value.
		/// </summary>
		internal Logic.Service.ErrorManagement.RunningMachineError CurrentError;
		internal Logic.Service.ErrorManagement.RunningMachineErrorMCU5 CurrentErrorMCU5;
		
		public void HandleLanguageChanged(object sender,System.EventArgs e)
		{
			// Redraws with the stored error and style, through the MCU5 overload when an MCU5 error
			// is shown, so all texts come from the new language.
			if (CurrentError == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E999_MCU5_Error)
				SetError(CurrentErrorMCU5);
			else
				SetError(CurrentError, IsError);
		}
		
		internal void SetError(Logic.Service.ErrorManagement.RunningMachineErrorMCU5 error)
		{
			// MCU5 errors always use the error style. Unlike the other overload, this one does not
			// restart the animation; only its target colour changes.
			IsError = true;

			((ColorAnimation)((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Children[0]).To = red;

			this.CurrentErrorMCU5 = error;
			// Storing the E999 marker makes HandleLanguageChanged route later redraws back to this
			// overload.
			this.CurrentError = MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E999_MCU5_Error;

			this.TextTryResetError.Text = "";
			if (error != MCU_VI.Logic.Service.ErrorManagement.RunningMachineErrorMCU5.None)
			{
				this.LineHeaderIcon.Background = (ImageBrush)this.Resources["ErrorIcon"];
				// The code shown is the first three characters of the enum name.
				this.ErrorCode.Text = error.ToString().Substring(0,3);

				// When no text exists for this error in the current language, ErrorText keeps
				// whatever it showed before.
				if (MCU_VI.Logic.Service.ErrorManagement.AvailableHeaderTextsMCU5.ContainsKey((int)error)
					&& MCU_VI.Logic.Service.ErrorManagement.AvailableHeaderTextsMCU5[(int)error].ContainsKey(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentLanguage)){
					this.ErrorText.Text = MCU_VI.Logic.Service.ErrorManagement.AvailableHeaderTextsMCU5[(int)error][MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentLanguage];
				}	
			}
		}
		
		internal void SetError(Logic.Service.ErrorManagement.RunningMachineError error, bool isError)
        {
            IsError = isError;
			
			((ColorAnimation)((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Children[0]).To = (IsError ? red : orange);

			((System.Windows.Media.Animation.Storyboard)this.Resources["ExtAnimation"]).Begin((FrameworkElement)this.MyExtBorder, true);

			this.CurrentError = error;

			// Removing the handler before adding it keeps a single subscription however often
			// SetError is called for errors that have a reset time.
			if(MCU_VI.Logic.Service.ErrorManagement.GetInstance.HasAutoResetTime(this.CurrentError))
			{
				MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer -= GetInstance_SecondTimer;
				MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
			}
			
			// The reset hint is set back to its pending text on every call, even for error value
			// 0.
			this.TextTryResetError.Text = Common.GuiHelper.GetString("TryResetError");
			// An error value of 0 leaves the icon, code and text unchanged.
			if(error != 0)
			{
				if(isError)
				{
					this.LineHeaderIcon.Background = (ImageBrush)this.Resources["ErrorIcon"];
				}
				else
				{
					this.LineHeaderIcon.Background = (ImageBrush)this.Resources["ServiceIcon"];
				}
				// Codes are the first four characters of the enum name, so E151_FU_Error shows
				// E151 and S130_SpeedIncrement shows S130. The same text serves as the string key
				// in the last branch, and a name shorter than four characters would make Substring
				// throw.
				this.ErrorCode.Text = error.ToString().Substring(0,4);
				this.ErrorText.Text = "";
				if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E151_FU_Error)
				{
					// For E151 the text depends on CurrentFiErrors: each listed value has its own
					// string key, and any other non-zero value gets the generic E151 text with the
					// number, so 7 gives "<E151 text> (7) ". A value of 0 leaves the text empty.
					if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors != 0)
					{
						if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 5)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_5");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 9)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_9");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 16)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_16");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 17)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_17");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 19)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_19");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 20)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_20");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 21)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_21");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 22)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_22");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 23)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_23");
						}
						else if(MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors == 32)
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151_32");
						}
						else
						{
							this.ErrorText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("E151") + " (" + MCU_VI.Logic.Control.MSRInterface.GetInstance.CurrentFiErrors + ") ";
						}
					}
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153_Option)
				{
					// ErrorText was just emptied, so these appends give the same result as plain
					// assignments.
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E153_MissingOption");
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153_FIV)
				{
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E153_FI");
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.S130_SpeedIncrement)
				{
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E130");
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153_MSRMini)
				{
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E153_MSRMini");
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153_MSRV)
				{
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E153_MSR");
				}
				else if(error == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
				{
					// The E160 text depends on whether the active interface is of type MSRMCU5.
					if((Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.MCU5.MSRMCU5))
					{
						this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E160MCU5");
					}
					else
					{
						this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("E160MCU6");
					}
				}
				else if(error == Logic.Service.ErrorManagement.RunningMachineError.S180_FI_Update_Error)
				{
					string errorInfoTextAdd=MCU_VI.Logic.Service.ErrorManagement.GetInstance.GetErrorInfoText(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.S180_FI_Update_Error);
					// The extra detail follows a colon only when GetErrorInfoText returns a
					// non-empty string, and the value appended is read from
					// CurrentErrorInformations.
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString("S180") + (errorInfoTextAdd != "" ? ": " + MCU_VI.Logic.Service.ErrorManagement.GetInstance.CurrentErrorInformations[MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.S180_FI_Update_Error] : "");
				}
				else
				{
					// Any other error uses its four-character code as the string key.
					this.ErrorText.Text += MCU_VI.GUI.Common.GuiHelper.GetString(this.ErrorCode.Text);
				}
					
				if ((error==MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E170_Hydraulic_Error)
				    ||(error==MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.S170_Hydraulic_Warning))
				{ // no reset for Hydraulic, reserved for service or future purposes
					// This hides the reset area for both hydraulic codes, and Release then ignores
					// taps on it.
					this.TryReset.Visibility=Visibility.Collapsed;
				}
					
			  if ((error==Logic.Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
				  ||(error==Logic.Service.ErrorManagement.RunningMachineError.S165_ExtFailsafe)
				  ||(error==Logic.Service.ErrorManagement.RunningMachineError.E153)
				  ||(error==Logic.Service.ErrorManagement.RunningMachineError.S153_No_MCU_Communication))
				{ // show reset option for display communication and Failsafe problems
					// This swaps the lock image for the unlocked one; Reset swaps it back.
					this.UnlockReset();
				}

			}
			
		}
		
        void GetInstance_FIStateChanged(object sender, EventArgs e)
        {
			// Only an E152 error shown in error style reacts to state changes; for any other error
			// the reset hint is left alone.
			if(this.CurrentError == MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E152_FU_Error && this.IsError)
            {
				// Off the UI thread the handler queues itself on the dispatcher and returns, so
				// the state checks below only run on the UI thread.
				if(!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    this.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        GetInstance_FIStateChanged(sender, e);
                    }), System.Windows.Threading.DispatcherPriority.Normal);

                    return;
                }

                // FU_STATE_ON reports success and FU_STATE_ERROR reports failure; any other state
                // leaves the hint as it is.
                if (Logic.Control.MSRInterface.GetInstance.CurrentFIState == Logic.Control.FIState.FU_STATE_ON)
                {
                    this.TextTryResetError.Text = MCU_VI.GUI.Common.GuiHelper.GetString("ResetErrorSuccess");
                }

                if (Logic.Control.MSRInterface.GetInstance.CurrentFIState == Logic.Control.FIState.FU_STATE_ERROR)
                {
                    this.TextTryResetError.Text = MCU_VI.GUI.Common.GuiHelper.GetString("ResetErrorFailed");
                }
            }
        }

        public void UnlockReset()
        {
            this.ResetImage.Background=(ImageBrush)this.Resources["ResetUnlocked"];
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
			
            // The details area is checked first, so a point inside both areas only raises
            // ShowDetails.
            if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, this.Details, false))
			{
                if (this.ShowDetails != null)
                    this.ShowDetails(this, new EventArgs());
            }
            else if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, this.TryReset, false)
                && this.TryReset.Visibility == Visibility.Visible)
            {
				// The hint goes back to its pending text before TryResetError is raised, so the
				// result reported later replaces it.
				this.TextTryResetError.Text=MCU_VI.GUI.Common.GuiHelper.GetString("TryResetError");
				if (this.TryResetError != null)
					this.TryResetError(this,new EventArgs());
            }
        }

		public event EventHandler TryResetError;
		public event EventHandler ShowDetails;
		
		public void ShowTryReset()
		{
			// This shows the grid around the reset area. The TryReset visibility that Release
			// checks is a separate setting.
			this.GridTryReset.Visibility=Visibility.Visible;			
		}
		
		public void SetResetResult(bool success)
		{
			if(!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    SetResetResult(success);
                }), System.Windows.Threading.DispatcherPriority.Normal);

                return;
            }

			// For E152 a successful result is skipped, because GetInstance_FIStateChanged reports
			// success once the state becomes FU_STATE_ON. Failures are always shown.
			if(!success || this.CurrentError != MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E152_FU_Error)
            {
				this.TextTryResetError.Text = MCU_VI.GUI.Common.GuiHelper.GetString(success ? "ResetErrorSuccess" : "ResetErrorFailed");
			}
		}
		public void Reset()
		{
			// This puts the lock image back, undoing UnlockReset.
			this.ResetImage.Background=(ImageBrush)this.Resources["LockImage"];			
		}

        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
	}
}
