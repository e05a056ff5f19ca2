/*
 * Parses a line-oriented service description into a ServiceDescription holding the service type,
 * optional UTV, major and minor version, and lists of actions, callbacks and variables.
 * ParseDescription reads level-0 lines in a fixed index order. It hands the action, variable and
 * callback sections to ParseActions, ParseVariables and ParseCallbacks. Each of these consumes its
 * deeper lines and returns the first line it could not use, or null at end of input, so the caller
 * can carry on from there. After all sections are read, arguments that name a related variable
 * take that variable's data type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XDOP.Core.Exception;

namespace XDOP.Core.Description
{
    public class ServiceDescription : Description
    {
        private string MyServiceType;
        /// <summary>
        /// Stays an empty string when the description has no level-0 index-3 UTV line.
        /// </summary>
        private string MyUTV;
        private string MyMajorVersion;
        private string MyMinorVersion;
        /// <summary>
        /// None of the three lists is ever null, because ParseDescription creates them before
        /// parsing. A missing section therefore leaves an empty list.
        /// </summary>
        private List<Action> MyActionList;
        private List<Action> MyCallbackList;
        private List<Variable> MyVariableList;

        /// <summary>
        /// The complete text that was passed to ParseDescription, kept alongside the values parsed
        /// from it.
        /// </summary>
        private string originalMessage;

        public List<Action> CallbackList
        {
            get { return MyCallbackList; }
        }

        public List<Action> ActionList
        {
            get { return MyActionList; }
        }

        public List<Variable> variableList
        {
            get { return MyVariableList; }
        }

        public String ServiceType
        {
            get { return MyServiceType; }
        }

        public String UTV
        {
            get { return MyUTV; }
        }

        public String MajorVersion
        {
            get { return MyMajorVersion; }
        }

        public String MinorVersion
        {
            get { return MyMinorVersion; }
        }

        /// <summary>
        /// Internal entry point that forwards its arguments unchanged to ParseDescription.
        /// </summary>
        internal static Description MakeDescription(string message, int serviceIndex)
        {
            return ParseDescription(message, serviceIndex);
        }


        /// <summary>
        /// Required lines are level 0 with indices 0, 1, 2, 4 and 5, in that order. Indices 3, 6, 7
        /// and 8 may each be left out, in which case the same line is tested against the next key.
        /// Any line out of place throws an XDOPException with DescriptionParsingError and the raw
        /// line as its message.
        /// </summary>
        public static Description ParseDescription(string message, int serviceIndex)
        {
            // One reader is shared with every helper parser, so each ReadLine anywhere advances
            // the same position through message.
            System.IO.StringReader reader = new System.IO.StringReader(message);

            DescriptionLine line;

            int tmpServiceIndex;

            string serviceType;
            string serviceID;
            string utv = "";
            string majorVersion;
            string minorVersion;

            List<Action> actionList = new List<Action>();
            List<Action> callbackList = new List<Action>();
            List<Variable> variableList = new List<Variable>();

            line = new DescriptionLine(reader.ReadLine());

            //serviceindex
            if (line.Level != 0 || line.Index != 0)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
            // A line with no comment is accepted, and only a present comment that differs from the
            // expected key is rejected. The same rule holds for every keyed line in this file.
            if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "X_ServiceIndex")
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                    "expected 'X_ServiceIndex' but was '" + line.Comment + "'");
            // Int32.Parse throws FormatException on non-numeric text, not XDOPException.
            tmpServiceIndex = Int32.Parse(line.Value);
            // Rejects a description meant for another service. For example, serviceIndex 2 with a
            // first-line value of 3 throws here.
            if (serviceIndex != tmpServiceIndex)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, "Wrong service index, expected " + serviceIndex.ToString() + " but was '" + tmpServiceIndex.ToString() +"'");


            line = new DescriptionLine(reader.ReadLine());


            // service Type
            if (line.Level != 0 || line.Index != 1)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
            if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "serviceType")
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                    "expected 'serviceType' but was '" + line.Comment + "'");


            serviceType = line.Value;
            line = new DescriptionLine(reader.ReadLine());

            //serviceID
            if (line.Level != 0 || line.Index != 2)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
            if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "serviceId")
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                    "expected 'serviceId' but was '" + line.Comment + "'");
            serviceID = line.Value;

            line = new DescriptionLine(reader.ReadLine());

            //utv
            if (line.Level == 0 && line.Index == 3)
            {
                // UTV is optional. If the line after serviceId is index 4 instead, this block is
                // skipped, utv stays empty and that same line is checked as majorVersion below.
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "UTV")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'UTV' but was '" + line.Comment + "'");
                utv = line.Value;
                // Advances only when the UTV line was consumed, so an unused line is not lost.
                line = new DescriptionLine(reader.ReadLine());
            }


            //majorVersion
            if (line.Level != 0 || line.Index != 4)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
            if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "majorVersion")
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                    "expected 'majorVersion' but was '" + line.Comment + "'");
            majorVersion = line.Value;
            line = new DescriptionLine(reader.ReadLine());

            //minorVersion
            if (line.Level != 0 || line.Index != 5)
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
            if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "minorVersion")
                throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                    "expected 'minorVersion' but was '" + line.Comment + "'");
            minorVersion = line.Value;

            // From here on each optional section is recognised by its level-0 index. A line whose
            // index matches none of 6, 7 or 8 falls through every check and ends parsing.
            line = new DescriptionLine(reader.ReadLine());


            // action list
            if (line.Level == 0 && line.Index == 6)
            {
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "actionList")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'actionList' but was '" + line.Comment + "'");
                // A section header only marks the start of a list, so any value on it is rejected.
                if (!string.IsNullOrEmpty(line.Value))
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, "actionList must not have a value");
                // ParseActions returns the first line after the action entries, or null at end of
                // input. That line then becomes the candidate for the variable list header.
                line = ParseActions(reader, ref actionList);
            }

            // A null line means the input has ended, so the remaining sections are treated as
            // absent.
            if (line != null)
            {
                //variable list
                if (line.Level == 0 && line.Index == 7)
                {
                    if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "variableList")
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "expected 'variableList' but was '" + line.Comment + "'");
                    if (!string.IsNullOrEmpty(line.Value))
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "variableList must not have a value");
                    // The line returned after the variables becomes the candidate for the callback
                    // list header.
                    line = ParseVariables(reader, ref variableList);
                }
            }

            if (line != null)
            {
                if (line.Level == 0 && line.Index == 8)
                {
                    // callback list
                    if (line.Comment != "" && line.Comment != "callbackList")
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "Expected 'callbackList' but was '" + line.Comment + "'");

                    // Callbacks are the last section, and the line returned here is not examined
                    // further.
                    line = ParseCallbacks(reader, ref callbackList);
                }
            }


            // Data types are resolved only after every section is read, because the action list
            // comes before the variable list in the text. An argument with a relatedVariable gets
            // a fresh DataType built from the variable of the same name. If several variables
            // share that name, the last one in the list wins.
            foreach (Action action in actionList)
            {
                foreach (Argument argument in action.ArgumentList)
                {
                    if (!string.IsNullOrEmpty(argument.RelatedVariable))
                    {
                        foreach (Variable iotcVariable in variableList)
                        {
                            if (iotcVariable.Name.Equals(argument.RelatedVariable))
                                argument.SetDataType(new DataType(iotcVariable.DataType.SimpleDataType));
                        }
                    }
                    // Every argument must end up with a data type, either from its own dataType
                    // line or from a matched variable. For example, relatedVariable 'Speed' with
                    // no variable named 'Speed' and no dataType line throws here.
                    if (argument.DataType == null)
                        throw new XDOPException("No data type found!");
                }
            }

            // Callback arguments are resolved the same way, against the same variable list.
            foreach (Action callback in callbackList)
            {
                foreach (Argument argument in callback.ArgumentList)
                {
                    if (!string.IsNullOrEmpty(argument.RelatedVariable))
                    {
                        foreach (Variable iotcVariable in variableList)
                        {
                            if (iotcVariable.Name.Equals(argument.RelatedVariable))
                                argument.SetDataType(new DataType(iotcVariable.DataType.SimpleDataType));
                        }
                    }
                    if (argument.DataType == null)
                        throw new XDOPException("No data type found!");
                }
            }

            // The serviceIndex argument, already shown equal to the parsed value, is what gets
            // stored.
            return new ServiceDescription(serviceType, serviceIndex, actionList, majorVersion, minorVersion, utv, callbackList, variableList, message);
        }


        /// <summary>
        /// Reads callback entries at level 1 until a line below level 1 or the end of input,
        /// appending one Action per entry. Each entry needs index 0 X_CallbackIndex and index 1
        /// name, followed by an optional index-2 argumentList header. Returns the first line below
        /// level 1, or null when the input ends.
        /// </summary>
        internal static DescriptionLine ParseCallbacks(StringReader reader, ref List<Action> callbacks)
        {
            int index;
            string name;
            List<Argument> arguments;

            DescriptionLine line = new DescriptionLine(reader.ReadLine());
            while (line != null && line.Level >= 1)
            {
                // A fresh list for each entry, so an entry without an argument list still gets its
                // own empty list.
                arguments = new List<Argument>();

                if (line.Level != 1 || line.Index != 0)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "X_CallbackIndex")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'X_CallbackIndex' but was '" + line.Comment + "'");
                index = Int32.Parse(line.Value);
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 1 || line.Index != 1)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "name")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'name' but was '" + line.Comment + "'");
                name = line.Value;

                // Reads the raw line so the end of input can be detected before a DescriptionLine
                // is built. A null here ends the loop once this entry is added.
                string line2 = reader.ReadLine();
                if (line2 != null)
                {
                    line = new DescriptionLine(line2);

                    // If the line is not an argumentList header, it is kept as the lookahead for
                    // the loop check, such as the next callback's index-0 line or a level-0 line.
                    if (line.Level == 1 && line.Index == 2)
                    {
                        //argument list
                        if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "argumentList")
                            throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                                "expected 'argumentList' but was '" + line.Comment + "'");
                        if (!string.IsNullOrEmpty(line.Value))
                            throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                                "argumentList must not have a value");
                        // ParseArguments returns the first line it did not consume, and that line
                        // drives the next iteration.
                        line = ParseArguments(reader, ref arguments);
                    }
                }
                else line = null;

                // An entry is added only after its optional argument list has been fully read.
                callbacks.Add(new Action(index, name, arguments));
            }

            return line;
        }

        /// <summary>
        /// Same layout and flow as ParseCallbacks, but expects X_ActionIndex and fills the action
        /// list. Returns the first line below level 1, or null at end of input.
        /// </summary>
        internal static DescriptionLine ParseActions(StringReader reader, ref List<Action> actions)
        {
            int index;
            string name;
            List<Argument> arguments;

            DescriptionLine line = new DescriptionLine(reader.ReadLine());
            while (line != null && line.Level >= 1)
            {
                arguments = new List<Argument>();

                if (line.Level != 1 || line.Index != 0)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "X_ActionIndex")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'X_ActionIndex' but was '" + line.Comment + "'");
                index = Int32.Parse(line.Value);
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 1 || line.Index != 1)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "name")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'name' but was '" + line.Comment + "'");
                name = line.Value;

                string line2 = reader.ReadLine();
                if (line2 != null)
                {
                    line = new DescriptionLine(line2);

                    if (line.Level == 1 && line.Index == 2)
                    {
                        //argument list
                        if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "argumentList")
                            throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                                "expected 'argumentList' but was '" + line.Comment + "'");
                        if (!string.IsNullOrEmpty(line.Value))
                            throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                                "argumentList must not have a value");
                        line = ParseArguments(reader, ref arguments);
                    }
                }
                else line = null;

                actions.Add(new Action(index, name, arguments));
            }

            return line;
        }


        /// <summary>
        /// Reads argument entries at level 2. Each starts with index 0 X_ArgumentIndex, index 1
        /// name and index 2 direction, then has optional index 3 retval, index 4 relatedVariable
        /// and index 5 dataType. An argument is appended when its relatedVariable or dataType line
        /// is read. Returns the first line below level 2, or null when the input ends right after
        /// an argument.
        /// </summary>
        internal static DescriptionLine ParseArguments(StringReader reader, ref List<Argument> arguments)
        {
            DescriptionLine line = new DescriptionLine(reader.ReadLine());
            int index;
            string name;
            bool isRetVal = false;
            Argument.DirectionEnum direction;
            DataType datatype = null;
            string relatedVariable = "";

            while (line.Level >= 2)
            {
                // Per-argument values are reset here, so a retval flag, data type or related
                // variable never carries over to the next argument.
                isRetVal = false;
                datatype = null;
                relatedVariable = "";

                if (line.Level != 2 || line.Index != 0)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "X_ArgumentIndex")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'X_ArgumentIndex' but was '" + line.Comment + "'");
                index = Int32.Parse(line.Value);
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 2 || line.Index != 1)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "name")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'name' but was '" + line.Comment + "'");
                name = line.Value;
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 2 || line.Index != 2)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "direction")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'direction' but was '" + line.Comment + "'");
                // The check ignores case, so 'in' or 'IN' gives In. Any other text, including an
                // empty value, gives Out.
                direction = line.Value.ToLower().Equals("in")
                    ? Argument.DirectionEnum.In
                    : Argument.DirectionEnum.Out;
                line = new DescriptionLine(reader.ReadLine());


                // retval is a presence flag, and its line must carry no value.
                if (line.Level == 2 && line.Index == 3)
                {
                    if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "retval")
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "expected 'retval' but was '" + line.Comment + "'");
                    if (!string.IsNullOrEmpty(line.Value))
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, "retval must not have a value");
                    isRetVal = true;
                    line = new DescriptionLine(reader.ReadLine());
                }

                if (line.Level == 2 && line.Index == 4)
                {
                    if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "relatedVariable")
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "expected 'relatedVariable' but was '" + line.Comment + "'");

                    relatedVariable = line.Value;

                    string line2 = reader.ReadLine();
                    // Added with datatype still null from the reset above, and ParseDescription
                    // fills in the type later from the named variable.
                    arguments.Add(new Argument(index, name, direction, isRetVal, datatype, relatedVariable));
                    if (line2 == null)
                        return null;
                    line = new DescriptionLine(line2);
                }


                if (line.Level == 2 && line.Index == 5)
                {
                    if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "dataType")
                        throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                            "expected 'dataType' but was '" + line.Comment + "'");
                    // The argument carries its own type here, so it needs no related variable to
                    // resolve.
                    datatype = new DataType(DataType.SimpleTypeFromString(line.Value));

                    arguments.Add(new Argument(index, name, direction, isRetVal, datatype, relatedVariable));
                    string line2 = reader.ReadLine();
                    // A null return tells the calling parsers that the input has ended, so they
                    // stop their own loops.
                    if (line2 == null)
                        return null;
                    line = new DescriptionLine(line2);
                }
            }

            return line;
        }


        /// <summary>
        /// Reads variable entries at level 1: index 0 X_VariableIndex, index 1 name, index 2
        /// dataType, an optional index-3 line and a required index-4 flags line. Returns null when
        /// the input ends before the first entry or after any entry. Otherwise it returns the first
        /// line below level 1.
        /// </summary>
        internal static DescriptionLine ParseVariables(StringReader reader, ref List<Variable> variables)
        {
            int index;
            string name;
            DataType datatype = null;
            string flags = "";

            string line2 = reader.ReadLine();
            // A variable section header at the very end of the input yields no variables.
            if (line2 == null)
                return null;
            DescriptionLine line = new DescriptionLine(line2);
            while (line.Level >= 1)
            {
                if (line.Level != 1 || line.Index != 0)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "X_VariableIndex")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'X_VariableIndex' but was '" + line.Comment + "'");
                index = Int32.Parse(line.Value);
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 1 || line.Index != 1)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "name")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'name' but was '" + line.Comment + "'");
                name = line.Value;
                line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 1 || line.Index != 2)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "dataType")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'dataType' but was '" + line.Comment + "'");
                datatype = new DataType(DataType.SimpleTypeFromString(line.Value));


                line = new DescriptionLine(reader.ReadLine());

                // The index-3 line is skipped without checking its comment or keeping its value.
                if (line.Level == 1 && line.Index == 3)
                    line = new DescriptionLine(reader.ReadLine());

                if (line.Level != 1 || line.Index != 4)
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!string.IsNullOrEmpty(line.Comment) && line.Comment != "flags")
                    throw new XDOPException(ErrorCodeEnum.DescriptionParsingError,
                        "expected 'flags' but was '" + line.Comment + "'");
                // Flags are kept as the raw text of the line's value.
                flags = line.Value;

                variables.Add(new Variable(index, name, datatype, flags));

                string line3 = reader.ReadLine();
                if (line3 == null)
                    return null;
                line = new DescriptionLine(line3);
            }

            return line;
        }

        private int MyServiceIndex;

        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        /// <summary>
        /// The public setter lets callers replace the stored text, but the parsed values do not
        /// change with it.
        /// </summary>
        public string OriginalMessage
        {
            get { return originalMessage; }
            set { originalMessage = value; }
        }

        /// <summary>
        /// Private, so instances come only from ParseDescription. The lists are stored by
        /// reference, so changes made through the list properties change this description.
        /// </summary>
        private ServiceDescription(String serviceType, int serviceIndex, List<Action> actionList, String majorVersion,
            String minorVersion, String utv, List<Action> callbackList, List<Variable> variableList, string message)
        {

            OriginalMessage = message;
            MyMinorVersion = minorVersion;
            MyMajorVersion = majorVersion;
            MyUTV = utv;
            MyActionList = actionList;
            MyCallbackList = callbackList;
            MyVariableList = variableList;
            MyServiceIndex = serviceIndex;
            MyServiceType = serviceType;
        }



    }
}
