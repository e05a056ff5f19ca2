using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Abstract base class for response messages to description request messages
    /// </summary>
    public abstract class DescriptionResponseMessage : Message
    {
        /// <summary>
        /// Holds the raw description payload, without the frame prefix or the "*Z" suffix.
        /// </summary>
        private byte[] myText;
        /// <summary>
        /// Message text of the DescriptionResponseMessage
        /// </summary>
        protected byte[] MyText
        {
            get { return myText; }
            set { myText = value; }
        }

        /// <summary>
        /// Gives back the text of the DescriptionResponseMessage
        /// </summary>
        /// <returns>Message text</returns>
        public byte[] GetText()
        {
            return MyText;
        }
    }
}
