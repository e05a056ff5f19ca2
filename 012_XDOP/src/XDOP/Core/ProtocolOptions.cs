/*
 * Holds mutable protocol settings with defaults: default indices are sent, checksums are mandatory
 * and both timeouts start at 2000 ms. Every setter stores the given value without range checks, so
 * a zero or negative timeout is kept as given.
 */
namespace XDOP.Core
{
    public class ProtocolOptions
    {
        public bool SendDefaultIndices
        {
            get { return sendDefaultIndices; }
            set { sendDefaultIndices = value; }
        }
        private bool sendDefaultIndices = true;

        public bool ChecksumIsMandatory
        {
            get { return ChecksumMandatory; }
            set { ChecksumMandatory = value; }
        }
        // these values are in milliseconds
        public int MessageTimeout
        {
            get { return messageTimeout; }
            set { messageTimeout = value; }
        }

        public int ServiceDescriptionMessageTimeout
        {
            get { return serviceDescriptionMessageTimeout; }
            set { serviceDescriptionMessageTimeout = value; }
        }

        private int messageTimeout = 2000;
        private int serviceDescriptionMessageTimeout = 2000;
        private bool ChecksumMandatory = true;
    }
}
