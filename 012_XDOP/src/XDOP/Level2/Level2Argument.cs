using System;
using XDOP.Core;
using XDOP.Core.Exception;

namespace XDOP.Level2 {
  /// <summary>
  /// Simple class that represents an argument of a service.
  /// </summary>
  public class Level2Argument {
    /// <summary>
    /// Name of the argument.
    /// </summary>
    private string name;
    /// <summary>
    /// Index of the argument.
    /// </summary>
    private Int32 index;
    /// <summary>
    /// Value of the argument.
    /// </summary>
    private Object argValue;
    /// <summary>
    /// Service's data type.
    /// </summary>
    private DataType dataType;

    /// <summary>
    /// Gets or sets the data type of the argument.
    /// </summary>
    /// <value>The data type of the argument.</value>
    public DataType DataType {
      get {
        return this.dataType;
      }
      set {
        dataType = value;
      }
    }

    /// <summary>
    /// Gets or sets the argument's value.
    /// </summary>
    /// <value>Argument's value.</value>
    public Object Value {
      get {
        return this.argValue;
      }
      set {
        this.argValue = value;
      }
    }

    /// <summary>
    /// Gets or sets the level 2 argument's index.
    /// </summary>
    /// <value>The level 2 argument's index.</value>
    public Int32 Index {
      get {
        return this.index;
      }
      set {
        this.index = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the level 2 argument.
    /// </summary>
    /// <value>The name of the level 2 argument.</value>
    public String Name {
      get {
        return this.name;
      }
      set {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets the argument's value as a byte array.
    /// </summary>
    /// <returns>Argument's value as byte array.</returns>
    public byte[] GetByteValue() {
      return DataType.ByteArrayFromValue(this.DataType, this.Value);
    }

    /// <summary>
    /// Coverts the argument's value to a string.
    /// </summary>
    /// <param name="value">The value of the argument.</param>
    /// <param name="dt">The data type of the argument.</param>
    /// <param name="info">UPnP special CultureInfo.</param>
    /// <returns>A string representation of the Value parameter.</returns>
    public static String ValueToString(object value, DataType dt, System.Globalization.CultureInfo info) {
      // Wraps the value in a throwaway argument with an empty name and index 0 so the instance
      // conversion can be reused.
      return new Level2Argument("", 0, value, dt).ValueToString(info);
    }

    /// <summary>
    /// Coverts the argument's value to a string.
    /// </summary>
    /// <param name="info">The localized information that is suitable for the current language.</param>
    /// <returns>The value of the level2 argument in a string presentation.</returns>
    public String ValueToString(System.Globalization.CultureInfo info) {
      // A fresh format object is built on each call, so setting ShortDatePattern below never
      // alters the caller's culture. The "d" format used by the date cases reads that pattern.
      System.Globalization.DateTimeFormatInfo dtFormatInfo = new System.Globalization.DateTimeFormatInfo();
      String rtnValue = "";
      SimpleType type = DataType.SimpleDataType;
      try {
        switch(type) {
          case SimpleType.dt_binbase64:
            rtnValue = Convert.ToBase64String((byte[])this.Value);
            break;
          // Writes each byte as two lowercase hex digits, high nibble first, so 0x3F becomes "3f".
          // An empty array gives an empty string.
          case SimpleType.dt_binhex: {
            byte[] bytes = (byte[])this.Value;
            int len = bytes.Length * 2;
            char[] chars = new char[len];
            int i = 0;
            for(i = 0; i < len; i++) {
              byte b = 0;
              // Even positions take the high nibble of byte i / 2 and odd positions take its low
              // nibble.
              if((i & 1) == 0) {
                b = (byte)(bytes[i / 2] >> 4);
              } else {
                b = (byte)(bytes[i / 2] & 0x0F);
              }
              // Nibble values 10 to 15 map to 'a' to 'f'.
              if(b > 9) {
                chars[i] = (char)(b - 10 + 'a');
              } else {
                chars[i] = (char)(b + '0');
              }
            }
            rtnValue = (new System.Text.StringBuilder()).Append(chars).ToString();
            break;
          }
          case SimpleType.dt_ui1:
            rtnValue = ((byte)this.Value).ToString("");
            break;
          case SimpleType.dt_ui2:
            rtnValue = ((UInt16)this.Value).ToString("");
            break;
          case SimpleType.dt_ui4:
            rtnValue = ((UInt32)this.Value).ToString("");
            break;
          case SimpleType.dt_ui8:
            rtnValue = ((UInt64)this.Value).ToString("");
            break;
          case SimpleType.dt_i1:
            rtnValue = ((SByte)this.Value).ToString("");
            break;
          case SimpleType.dt_i2:
            rtnValue = ((Int16)this.Value).ToString("");
            break;
          case SimpleType.dt_i4:
            rtnValue = ((Int32)this.Value).ToString("");
            break;
          case SimpleType.dt_i8:
            rtnValue = ((Int64)this.Value).ToString("");
            break;
          case SimpleType.dt_int:
          case SimpleType.dt_float:
          case SimpleType.dt_char:
            rtnValue = this.Value.ToString();
            break;
          case SimpleType.dt_r4:
            // Accepts a boxed double or a boxed float. A boxed double has to be unboxed as double
            // first, because casting it straight to Single throws. It is then narrowed to single
            // precision before formatting.
            if(this.Value.GetType().Equals(typeof(double))) {
              double d = (double)this.Value;
              rtnValue = ((Single)d).ToString(info);
            } else {
              rtnValue = ((Single)this.Value).ToString(info);
            }
            break;
          case SimpleType.dt_r8:
            // Only a boxed double unboxes here. A boxed float or int throws, and the catch below
            // wraps it.
            double r8Value = (double)this.Value;
            rtnValue = r8Value.ToString(info);
            break;
          case SimpleType.dt_string:
            rtnValue = ((String)this.Value);
            break;
          case SimpleType.dt_date:
            // The hyphens are escaped so they stay literal. The result is a four-digit year, then
            // a two-digit month and day.
            dtFormatInfo.ShortDatePattern = "yyyy\\-MM\\-dd";
            rtnValue = ((DateTime)this.Value).ToString("d", dtFormatInfo);
            break;
          case SimpleType.dt_dateTime:
            // A literal T joins the date and the 24-hour time. No fraction or time zone is
            // written.
            dtFormatInfo.ShortDatePattern = "yyyy\\-MM\\-dd\\THH\\:mm\\:ss";
            rtnValue = ((DateTime)this.Value).ToString("d", dtFormatInfo);
            break;
          case SimpleType.dt_time:
            // Only the time of day is written. The date part of the value is dropped.
            dtFormatInfo.ShortDatePattern = "HH\\:mm\\:ss";
            rtnValue = ((DateTime)this.Value).ToString("d", dtFormatInfo);
            break;
          case SimpleType.dt_boolean:
            // Booleans are written as "1" or "0", not "true" or "false".
            rtnValue = ((bool)this.Value) ? "1" : "0";
            break;
          case SimpleType.dt_uri:
            rtnValue = this.Value.ToString();
            break;
          case SimpleType.dt_uuid:
            rtnValue = (String)this.Value;
            break;
          default:
            throw new InvalidArgumentException("System type \"" + type.ToString() + "\" not supported");
        }
        return rtnValue;
      } catch(Exception ex) {
        // Rethrows without wrapping so the unsupported-type message reaches the caller unchanged.
        if(ex is InvalidArgumentException) { throw; }
        throw new InvalidArgumentException("couldn't make argValue", ex);
      }
    }



    /// <summary>
    /// Method used to figure out datatype.
    /// </summary>
    /// <param name="dataType">The name of the data type, with or without the "dt_" prefix.</param>
    /// <returns>The matching simple type.</returns>
    public static SimpleType DataTypeFromString(string dataType) {
      // The prefix is stripped only when something follows it, so "dt_" alone fails below.
      // Matching is case-sensitive, and only int, float, char and string also accept a capitalized
      // form. A null name throws before any matching.
      if(dataType.StartsWith("dt_") && dataType.Length > 3)
        dataType = dataType.Substring(3);

      switch(dataType) {
        case "ui1": return SimpleType.dt_ui1;
        case "ui2": return SimpleType.dt_ui2;
        case "ui4": return SimpleType.dt_ui4;
        case "ui8": return SimpleType.dt_ui8;
        case "i1": return SimpleType.dt_i1;
        case "i2": return SimpleType.dt_i2;
        case "i4": return SimpleType.dt_i4;
        case "i8": return SimpleType.dt_i8;
        case "r4": return SimpleType.dt_r4;
        case "r8": return SimpleType.dt_r8;
        case "int":
        case "Int": return SimpleType.dt_int;
        case "float":
        case "Float": return SimpleType.dt_float;
        case "char":
        case "Char": return SimpleType.dt_char;
        case "string":
        case "String": return SimpleType.dt_string;
        case "date": return SimpleType.dt_date;
        case "dateTime": return SimpleType.dt_dateTime;
        case "time": return SimpleType.dt_time;
        case "boolean": return SimpleType.dt_boolean;
        case "uri": return SimpleType.dt_uri;
        case "uuid": return SimpleType.dt_uuid;
      }
      // Unknown names throw XDOPException rather than InvalidArgumentException. The message shows
      // the name after the prefix is stripped.
      throw new XDOPException("data type argValue was: '" + dataType + "'");
    }

    /// <summary>
    /// Method used to convert a Data type to a String representation.
    /// </summary>
    /// <param name="dt">The simple type.</param>
    /// <returns>The name of the matching system type.</returns>
    public static String GetRealSystemTypeFromString(SimpleType dt) {
      // dt_ui8, dt_i8, dt_binbase64 and dt_binhex have no entry here and reach the exception.
      switch(dt) {
        case SimpleType.dt_ui1: return "System.Byte";
        case SimpleType.dt_ui2: return "System.UInt16";
        case SimpleType.dt_ui4: return "System.UInt32";
        case SimpleType.dt_i1: return "System.SByte";
        case SimpleType.dt_i2: return "System.Int16";
        case SimpleType.dt_i4: return "System.Int32";
        case SimpleType.dt_int: return "System.Int64";
        case SimpleType.dt_r4: return "System.Single";
        case SimpleType.dt_r8: return "System.Double";
        case SimpleType.dt_float: return "System.String";
        case SimpleType.dt_char: return "System.Char";
        case SimpleType.dt_string: return "System.String";
        case SimpleType.dt_date: return "System.DateTime";
        case SimpleType.dt_dateTime: return "System.DateTime";
        case SimpleType.dt_time: return "System.DateTime";
        case SimpleType.dt_boolean: return "System.Boolean";
        case SimpleType.dt_uri: return "System.Uri";
        case SimpleType.dt_uuid: return "System.String";
      }
      throw new InvalidArgumentException("Data type not found: " + dt.ToString());
    }

    /// <summary>
    /// Intializes a new instance of the Leve2Argument class.
    /// </summary>
    /// <param name="name">The name of the argument.</param>
    /// <param name="index">The index of the argument.</param>
    /// <param name="Value">The value of the argument.</param>
    /// <param name="dataType">The data type of the argument</param>
    public Level2Argument(String name, Int32 index, Object Value, DataType dataType) {
      // No validation is done, so a value that does not suit the data type only fails when it is
      // converted.
      this.Name = name;
      this.Index = index;
      this.DataType = dataType;
      this.Value = Value;
    }
  }
}
