/*
 * Holds one variable parsed from a service description: its index, name, data type and flags text,
 * all fixed at construction.
 */
namespace XDOP.Core.Description
{
    public class Variable
    {
        private int MyVariableIndex;
        private string MyName;
        private DataType MyDataType;
        private string MyFlags;

        /// <summary>
        /// Equality looks only at the index, so two variables with the same index but different
        /// names compare equal. The hash code is the index itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Variable))
                return false;
            return VariableIndex == ((Variable) obj).VariableIndex;
        }

        public override int GetHashCode()
        {
            return VariableIndex;
        }


        public int VariableIndex
        {
            get { return MyVariableIndex; }
        }

        public string Name
        {
            get { return MyName; }
        }

        public DataType DataType
        {
            get { return MyDataType; }
        }

        public string Flags
        {
            get { return MyFlags; }
        }

        public Variable(int x_VariableIndex, string name, DataType dataType, string Flags)
        {
            MyVariableIndex = x_VariableIndex;
            MyName = name;
            MyFlags = Flags;
            MyDataType = dataType;
        }
    }
}
