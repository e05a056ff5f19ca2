using System;

namespace XDOP.Core.Description
{
    /// <summary>
    /// Class for argument
    /// </summary>
    public class Argument
    {
        /// <summary>
        /// Enum to indentify argument direction
        /// </summary>
        public enum DirectionEnum
        {
            In,
            Out
        }

        /// <summary>
        /// Describes one action argument. Identity is the index alone.
        /// </summary>
        int MyArgumentIndex;
        string MyName;
        DirectionEnum MyDirection;
        bool MyRetVal;
        DataType MyDataType;
        string MyRelatedVariable;

        /// <summary>
        /// Redefinition of Equals function
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if ArgumentIndex is equal</returns>
        public override bool Equals(object obj)
        {
            // Name, direction, data type and related variable are ignored when comparing.
            if (!(obj is Argument))
                return false;
            else
                return (this.MyArgumentIndex == ((Argument)obj).MyArgumentIndex);
        }

        /// <summary>
        /// Override of Equals operator
        /// </summary>
        /// <param name="a">Argument A</param>
        /// <param name="b">Argument B</param>
        /// <returns>true if actions compare as equal</returns>
        public static bool operator ==(Argument a, Argument b)
        {
            // The reference check first makes two nulls equal. The casts to object keep this
            // operator from calling itself.
            if ((object)a == (object)b)
            {
                return true;
            }
            else if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return (a.MyArgumentIndex == b.MyArgumentIndex);
        }

        /// <summary>
        /// Override of UnEquals operator
        /// </summary>
        /// <param name="a">Argument A</param>
        /// <param name="b">Argument B</param>
        /// <returns>false if actions compare as equal</returns>
        public static bool operator !=(Argument a, Argument b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Redefinition of GetHashCode, prevents compile warning
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Uses the same index as Equals, so equal arguments share a hash code.
            return this.MyArgumentIndex;
        }

        /// <summary>
        /// Data type
        /// </summary>
        public DataType DataType
        {
            get { return this.MyDataType; }
        }

        /// <summary>
        /// Argument index
        /// </summary>
        public int ArgumentIndex
        {
            get { return this.MyArgumentIndex; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return this.MyName; }
        }

        /// <summary>
        /// Holds only the variable's name as given and is not resolved here.
        /// </summary>
        public string RelatedVariable
        {
            get { return this.MyRelatedVariable; }
        }

        /// <summary>
        /// Direction
        /// </summary>
        public DirectionEnum Direction
        {
            get { return this.MyDirection; }
        }

        /// <summary>
        /// RetVal
        /// </summary>
        public bool RetVal
        {
            get { return this.MyRetVal; }
        }

        /// <summary>
        /// The data type can be set only once. Because the constructor already assigns it, pass
        /// null there if it is to be set later. Otherwise this always throws XDOPException.
        /// </summary>
        public void SetDataType( DataType type )
        {
            if (this.MyDataType != null)
                throw new XDOP.Core.Exception.XDOPException("data type already set");
            this.MyDataType = type;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="direction">direction</param>
        public Argument( int x_ArgumentIndex, string name, DirectionEnum direction, bool retVal, DataType dataType, string relatedVariable)
        {
            this.MyArgumentIndex = x_ArgumentIndex;
            this.MyName = name;
            this.MyRelatedVariable = relatedVariable;

            this.MyDirection = direction;
            // Stored as given. Nothing here ties retVal to the Out direction.
            this.MyRetVal = retVal;
            this.MyDataType = dataType;
        }
    }
}
