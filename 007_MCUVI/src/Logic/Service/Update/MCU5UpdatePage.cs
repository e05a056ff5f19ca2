namespace MCU_VI.Logic.Service.Update
{
    /// <summary>
    /// One page of MCU5 firmware from the update file: its page number and up to 128 bytes.
    /// </summary>
    class Page
    {
        public int PageNumber;

        public byte[] Bytes;

        public Page(int pageNumber, byte[] bytes)
        {
            PageNumber = pageNumber;
            Bytes = bytes;
        }
    }

    /// <summary>
    /// Progress of an MCU5 firmware update: the share of pages written and of the work done, in
    /// percent, whether it failed, and whether the last step has finished.
    /// </summary>
    public class UpdateEventArgs : System.EventArgs
    {
        public int WriteCounter;

        public int DoneCounter;

        public bool Failure;

        public bool Step3Done;

        public UpdateEventArgs(int writeCounter, int doneCounter, bool failure, bool step3Done)
        {
            WriteCounter = writeCounter;
            DoneCounter = doneCounter;
            Failure = failure;
            Step3Done = step3Done;
        }
    }
}
