using MCU_VI.Logic.Control;
using System;
using System.Windows;
using System.Windows.Input;


namespace MCU_VI.GUI
{
    /// <summary>
    /// Not public, so only this assembly can implement it. HandleLanguageChanged has the
    /// EventHandler signature, so it can be subscribed to an event directly.
    /// </summary>
    interface IGuiDialog
    {
        /// <summary>
        /// Press Event for mouse / touch emulation
        /// </summary>
        /// <param name="p"></param>
        void Press(Point p);
        /// <summary>
        /// Release Event for mouse / touch emulation
        /// </summary>
        /// <param name="p"></param>
        void Release(Point p);
        /// <summary>
        /// reset the GUI Window
        /// </summary>
        void Reset();

        bool DoGUIBack();

        /// <summary>
        /// isDown defaults to true, so a call that passes only the key reports a key press.
        /// </summary>
        void KeyboardInput(Key key, bool isDown = true);
        void ExternalKeysChanged(KeyboardKeyChangedEventArgs er);
        void HandleLanguageChanged(object sender, System.EventArgs e);
    }

    /// <summary>
    /// None is 0 and so the default. Add new popups at the end so existing entries keep their
    /// values.
    /// </summary>
    public enum Popup
    {
        None,
        StartCountdown,
        Help,
        AllowExternalControl,
        Service,
        ErrorScreen,
        PositionControlSettings,
        ConvertProfile,
        EnterWeight,
        EnterNewSpeed,
        EnterHeartRate,
        NewElevation,
        NewElevationRAW,
        SelectHRSource,
        EmergencyStop,
        ChangeRunningDirection,
        ErrorHistoy,
        InstalledUpgrades,
        AllTimeWorkoutLogs,
    }
    /// <summary>
    /// Numbers are explicit, and Unset = 0 is what an unassigned field holds. Keep the numbers
    /// unchanged when adding states.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// not set yet
        /// used as initial value
        /// </summary>
        Unset = 0,
        InitialSafetyMessages = 1,
        MainMenu = 2,
        ProfileSelection = 3,
        CardioSelection = 4,
        Run = 5,
        Summary = 6,
        Options = 7,
        ExternalProtocolSettings = 8,
        QuickSettings = 9,
        /// <summary>
        /// shows emergency stop information
        /// </summary>
        EmergencyStop = 10,
        SafetyMessages = 11,
        ServiceView = 12,
        Shutdown = 13,
        TreadmillLocked = 14,
        SoftwareUpdate = 15,
        ShutdownPopup = 16,
        HydraulicOptions = 17,
        MCU5Options = 18,
        Personalisation = 19,
        WIFISettings = 20,
        FTMSSettings = 21,
        SelectSelfChecks = 22,
        SelfCheck = 23
    }
}
