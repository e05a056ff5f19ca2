namespace MCU_VI.Logic.Service
{ 
    /// <summary>
    /// Mit dieser Klasse lässt sich die PDF-Erzeugung abbrechen
    /// </summary>
    public class AbortPDF
    {
        /// <summary>
        /// Wer PDF generiert boolean auf true setzen
        /// </summary>
        public bool Abort;
        /// <summary>
        /// Konstruktor
        /// </summary>
        public AbortPDF()
        {
            // A new instance starts uncancelled until Abort is set to true.
            Abort = false;
        }
    }
}
