using System;
using XDOP.Core.Exception;

namespace XDOP.Core.Description
{
    /// <summary>
    /// Base Class for:
    /// <list type="bullet">
    /// <item>ServiceDescription</item>
    /// <item>Device Description</item>
    /// </list>
    /// </summary>
    public abstract class Description
    {
        /// <summary>
        /// Types of description files that have to be parsed.
        /// </summary>
        public enum DescriptionTypes
        {
            /// <summary> root description
            /// </summary>
            RootDescription,
            /// <summary>
            /// device description
            /// </summary>
            DeviceDescription,
            /// <summary>
            /// service description
            /// </summary>
            ServiceDescription
        };

        /// <summary>
        /// DescriptionLine is a helper class that represents a line of the description file that is read from
        /// the device.
        /// </summary>
        internal class DescriptionLine
        {
            /// <summary>
            /// Indentation level of the line (number of leading spaces)
            /// </summary>
            public int Level;
            /// <summary>
            /// Index of the line in the description file
            /// </summary>
            public int Index;
            /// <summary>
            /// Description of what the value is
            /// </summary>
            public string Comment;
            /// <summary>
            /// Value of the line in the description file
            /// </summary>
            public string Value;
            /// <summary>
            /// Unparsed line of the description file
            /// </summary>
            public string RawLine;

            /// <summary>
            /// Method checks if a specific comment is in the line of the description file and extracts its value.
            /// </summary>
            /// <param name="commentPresent">Comment to be checked if applicable</param>
            /// <param name="value">Value of the comment in the parsed description file</param>
            /// <returns>True if the comment is present in the line</returns>
            public bool CheckComment(
               string commentPresent,
               out string value)
            {
                // The value is handed out even when the comment check then throws.
                value = Value;
                // A null or empty expected comment accepts any line.
                if (string.IsNullOrEmpty (commentPresent)) return true;
                if (commentPresent.Equals(Comment)) return true;
                // Unlike the single-argument overload, a mismatch throws a parsing error instead
                // of returning false.
                throw new XDOPException (ErrorCodeEnum.DescriptionParsingError,
                   "expected '" + commentPresent + "' but was '" + Comment + "'");
            }
            /// <summary>
            /// Method checks if a specific comment is in the line of the description file and extracts its value.
            /// </summary>
            /// <param name="commentPresent">Comment to be checked if applicable</param>
            /// <returns>True if the comment is present in the line</returns>
            public bool CheckComment(string commentPresent)
            {
                if (string.IsNullOrEmpty (commentPresent)) return true;
                if (commentPresent.Equals(Comment)) return true;
                return false;
            }
            /// <summary>
            /// Parses a line of the description file and extracts the different values in it.
            /// </summary>
            /// <param name="line">Line of the description to be parsed.</param>
            private void GetValues(string line)
            {
                // Level counts only leading space characters; a tab ends the count.
                Level = 0;
                int a = 0;
                for (; a < line.Length; a++)
                {
                    if (line[a] == ' ') Level++;
                    else
                    {
                        break;
                    }
                }
                // After trimming, index positions refer to the trimmed text, not the raw line.
                line = line.Trim();
                a = 0;
                // An empty or all-space line fails on this first access with an index-out-of-range
                // error, not a parsing error.
                while (line[a] >= '0' && line[a] <= '9')
                {
                    a++;
                    // A line that ends one character after its digits cannot hold ":" and "=", so
                    // it is rejected; e.g. "12x" throws once a reaches 2.
                    if (line.Length == a+1)  throw new XDOPException (new XDOPErrorCode(ErrorCodeEnum.DescriptionParsingError,line));
                }

                // Every line has to start with a numeric index.
                if (a==0) throw (new XDOPException (ErrorCodeEnum.DescriptionParsingError, line));

                Index = int.Parse(line.Substring(0, a));
                int posColon = line.IndexOf(":");
                if (posColon < 0) throw new XDOPException (ErrorCodeEnum.DescriptionParsingError, line);
                int posEqual = line.IndexOf("=");
                if (posEqual < 0)  throw new XDOPException (ErrorCodeEnum.DescriptionParsingError, line);
                // Comment is the text between the first ":" and the first "="; e.g. "3:Name=abc"
                // gives Comment "Name" and Value "abc".
                Comment = line.Substring(posColon + 1, posEqual - posColon - 1);

                // A trailing "=" yields an empty Value rather than null.
                Value = line.Length > posEqual + 1 ? line.Substring(posEqual + 1) : "";
            }
            /// <summary>
            /// DescriptionLine constructor that takes the string of a description file line an parses it accordingly.
            /// </summary>
            /// <param name="line">Line of the description file to be parsed</param>
            public DescriptionLine(string line)
            {
                RawLine = line;
                // -1 marks fields not yet parsed; GetValues either fills them or throws.
                Index = -1;
                Level = -1;
                Value = null;
                Comment = null;
                GetValues(line);
            }
        } // End class Description.DescriptionLine
    } // End class Description.Description
} // End namespace XDOP.Core.Description
