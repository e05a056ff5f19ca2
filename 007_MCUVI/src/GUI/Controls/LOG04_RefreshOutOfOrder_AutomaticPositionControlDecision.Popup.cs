namespace MCU_VI.GUI.Controls {
    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// It is used to ask from the user the decision whether the
    /// user wants to start the profile with or without automatic
    /// position control or wither the user wants to abort the profile
    /// start.
    /// </summary>
    public partial class AutomaticPositionControlDecision : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// All events pass this control as sender, so handlers can read ID from it; this class
        /// never reads it.
        /// </summary>
        public int ID;

        /// <summary>
        /// Texts are applied before subscribing; both run in the constructor, so no language change
        /// can come in between.
        /// </summary>
        public AutomaticPositionControlDecision() {
            this.InitializeComponent();
            this.HandleLanguageChanged(this, new System.EventArgs());
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
        }
        
        public void SetID(int id) {
            this.ID = id;
        }
        
        /// <summary>
        ///  give start profile without perturbation event
        /// </summary>
        public event System.EventHandler StartProfileWithoutPositionControl;
        
        /// <summary>
        /// tell popup messenger to stop profile start event
        /// </summary>
        public event System.EventHandler AbortStart;
        
        /// <summary>
        ///  give start profile with perturbation event
        /// </summary>
        public event System.EventHandler StartProfileWithPositionControl;
        
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) {
        }
        
        public void HandleLanguageChanged(object sender, System.EventArgs e) {
            this.PerturbationHeader.Text = GuiHelper.GetString("WarningAutomaticPositionControl");
            this.AutomaticPositionControlWarning.Text = GuiHelper.GetString("AutomaticPositionControlWarning");
            // OkW_O starts without position control and Ok starts with it; the texts and the
            // events in Release must keep this pairing.
            this.OkW_OText.Text = GuiHelper.GetString("StartW_O_PositionControl");
            this.Abortext.Text = GuiHelper.GetString("Abort");
            this.OkText.Text = GuiHelper.GetString("StartW_PositionControl");
        }
        
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true) {
            throw new System.NotImplementedException();
        }
        
        public void Press(System.Windows.Point p) {
        }
        
        /// <summary>
        /// The three checks are independent, not else-if; since the labels do not overlap in the
        /// StackPanel, a release raises at most one event.
        /// </summary>
        public void Release(System.Windows.Point p) {
            // Touch-Screen Mode.
            if (GuiHelper.IsPointInControl(p, this.Ok, false)) {
                // An event without subscribers is skipped, so a release on a button nobody listens
                // to does nothing.
                if (this.StartProfileWithPositionControl != null) {
                    this.StartProfileWithPositionControl(this, new EventArgs());
                }
            }
            if (GuiHelper.IsPointInControl(p, this.Abort, false)) {
                if (this.AbortStart != null) {
                    this.AbortStart(this, new EventArgs());
                }
            }
            if (GuiHelper.IsPointInControl(p, this.OkW_O, false)) {
                if (this.StartProfileWithoutPositionControl != null) {
                    this.StartProfileWithoutPositionControl(this, new EventArgs());
                }
            }
        }
        
        public void Reset() {
        }
        
        public bool DoGUIBack() {
            return false;
        }
    }
}
