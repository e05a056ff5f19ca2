using System;
using System.Collections.Generic;

namespace XDOP.Core.Description
{
    /// <summary>
    /// Class for Action
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Describes one action by index and name. The argument list is held by reference, not
        /// copied.
        /// </summary>
        int MyActionIndex;
        string MyName;
        List<Argument> MyArgumentList;
        int MyCountInArgs;

        /// <summary>
        /// Redefinition of Equals function. Compares ActionIndex and Name
        /// </summary>
        /// <param name="obj">Action to compare</param>
        /// <returns>true, if ActionIndex and Name are equal</returns>
        public override bool Equals(object obj)
        {
            // Only index and name take part in equality. The argument list is ignored.
            if (!(obj is Action))
                return false;
            else
                return (this.ActionIndex.ToString()+this.Name == ((Action)obj).ActionIndex.ToString()+((Action)obj).Name);
        }

        /// <summary>
        /// Override of Equals operator
        /// </summary>
        /// <param name="a">Action A</param>
        /// <param name="b">Action B</param>
        /// <returns>true if actions compare as equal</returns>
        public static bool operator ==(Action a, Action b)
        {
            // The reference check first makes two nulls equal. The casts to object avoid calling
            // this operator recursively.
            if ((object)a == (object)b)
            {
                return true;
            }
            else if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return (a.ActionIndex.ToString()+a.Name == b.ActionIndex.ToString()+b.Name);
        }

        /// <summary>
        /// Override of UnEquals operator
        /// </summary>
        /// <param name="a">Action A</param>
        /// <param name="b">Action B</param>
        /// <returns>false if actions compare as equal</returns>
        public static bool operator !=(Action a, Action b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Redefinition of GetHashCode, prevents compile warning
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.ActionIndex;
        }

        public int ActionIndex
        {
            get { return this.MyActionIndex; }
        }

        public string Name
        {
            get { return this.MyName; }
        }

        public List<Argument> ArgumentList
        {
            get { return this.MyArgumentList; }
        }

        public int CountInArgs
        {
            get { return this.MyCountInArgs; }
            set { this.MyCountInArgs = value; }
        }

        /// <summary>
        /// Action constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="argumentList"></param>
        public Action( int x_ActionIndex, string name, List<Argument> argumentList )
        {
            // CountInArgs counts only In arguments at construction time. Later changes to the
            // shared list do not update it.
            this.CountInArgs = 0;
            this.MyActionIndex = x_ActionIndex;
            this.MyName = name;
            this.MyArgumentList = argumentList;

            // argumentList must not be null, otherwise this loop throws NullReferenceException.
            foreach (Argument a in this.MyArgumentList)
            {
                if (a.Direction == Argument.DirectionEnum.In)
                    this.CountInArgs++;
            }


        }
    }
}
