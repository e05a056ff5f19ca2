namespace XDOP.schemas_galdevia_org.service
{
    using XDOP.Level2;

    public delegate void OnChangeTerminalLCD6x4PanelKeyState(byte[] newValue);
    public delegate void OnChangeTerminalLCD6x4PanelBuzzerTime(byte newValue);

    /// <summary>
    /// The terminal's keys and buzzer (service 1 of the MCU5 treadmill).
    /// </summary>
    public interface ISTerminalLCD6x4Panel : CodeGenerator.IServiceObjectV4
    {
        /// <summary>
        /// One bit a key that is held down.
        /// </summary>
        event OnChangeTerminalLCD6x4PanelKeyState KeyStateChanged;

        event OnChangeTerminalLCD6x4PanelBuzzerTime BuzzerTimeChanged;

        /// <summary>
        /// Presses the key with the given character as if at the terminal, until KeyUp.
        /// </summary>
        void KeyDown(char key);

        void KeyUp(char key);

        void Beep(byte duration);
    }

    public class TerminalLCD6x4Panel : ServiceObjectBase, ISTerminalLCD6x4Panel
    {
        public static string CodeGeneratorServiceType { get { return "urn:schemas-galdevia-org:service:TerminalLCD6x4Panel:1"; } }

        public TerminalLCD6x4Panel(IService service) : base(service, CodeGeneratorServiceType) { }

        public event OnChangeTerminalLCD6x4PanelKeyState KeyStateChanged { add { AddHandler("KeyState", value); } remove { RemoveHandler("KeyState", value); } }
        public event OnChangeTerminalLCD6x4PanelBuzzerTime BuzzerTimeChanged { add { AddHandler("BuzzerTime", value); } remove { RemoveHandler("BuzzerTime", value); } }

        public void KeyDown(char key)
        {
            Invoke("KeyDown", "key", key);
        }

        public void KeyUp(char key)
        {
            Invoke("KeyUp", "key", key);
        }

        public void Beep(byte duration)
        {
            Invoke("Beep", "duration", duration);
        }
    }
}
