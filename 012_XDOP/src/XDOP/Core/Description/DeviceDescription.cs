/*
 * Turns a device description message into an immutable DeviceDescription object. The message is
 * read line by line, and every line is checked for its nesting level, its position index and, when
 * present, its comment name. Required entries must appear at fixed indices, optional entries may
 * be skipped, and a service list at level 1 follows the device fields. MakeDescription does all of
 * the parsing and then hands the collected values to the private constructor; FromString only
 * casts its result. Any parsing failure comes out as an XDOPException with
 * DescriptionParsingError.
 */
using System;
using System.Collections.Generic;

namespace XDOP.Core.Description
{
    public class DeviceDescription : Description
    {
        /// <summary>
        /// Holds the parsed services in the order they appeared in the message.
        /// </summary>
        private List<Service> MyServiceList;
        private string MyDeviceType;
        private string MyUDN;
        private string MyEPC;
        private string MyDeviceIndex;
        private string MyManufacturer;
        /// <summary>
        /// This and MyModelUniformResourceLocator stay null when their optional lines are absent,
        /// while the other optional text fields stay "".
        /// </summary>
        private string MyManufacturerUniformResourceLocator;
        private string MyModelName;
        private string MyModelNumber;
        private string MyModelDescription;
        private string MyFriendlyName;
        private string MyModelUniformResourceLocator;
        private string MySerialNumber;
        /// <summary>
        /// Stores the message after MakeDescription has removed one leading CRLF, not the exact
        /// text the caller passed in.
        /// </summary>
        public string OriginalMessage;

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that changes it changes this
        /// description's services.
        /// </summary>
        public List<Service> ServiceList
        {
            get
            {
                return MyServiceList;
            }
        }

        public string DeviceType
        {
            get
            {
                return MyDeviceType;
            }
        }

        public string DeviceIndex
        {
            get
            {
                return MyDeviceIndex;
            }
        }

        public string FriendlyName
        {
            get
            {
                return MyFriendlyName;
            }
        }

        public string Manufacturer
        {
            get
            {
                return MyManufacturer;
            }
        }

        public string ManufacturerURL
        {
            get
            {
                return MyManufacturerUniformResourceLocator;
            }
        }

        public string ModelName
        {
            get
            {
                return MyModelName;
            }
        }

        public string ModelNumber
        {
            get
            {
                return MyModelNumber;
            }
        }

        public string ModelDescription
        {
            get
            {
                return MyModelDescription;
            }
        }

        public string EPC
        {
            get
            {
                return MyEPC;
            }
        }

        public string ModelURL
        {
            get
            {
                return MyModelUniformResourceLocator;
            }
        }

        public string SerialNumber
        {
            get
            {
                return MySerialNumber;
            }
        }

        public string UDN
        {
            get
            {
                return MyUDN;
            }
        }



        /// <summary>
        /// The cast cannot fail, because MakeDescription either returns a DeviceDescription or
        /// throws.
        /// </summary>
        public static DeviceDescription FromString(string description)
        {
            return (DeviceDescription)MakeDescription(description);
        }

        /// <summary>
        /// Private, so instances only come from MakeDescription; the argument order differs from
        /// the field order, so callers must match the parameter names.
        /// </summary>
        private DeviceDescription(string deviceindex, string deviceType, string udn, string friendlyname, string manufacturer
            , string manufacturerURL, string modelName, string modelURL, string modelNumber, string modelDescription, string serialNumber
            , string epc, List<Service> services, string originalMessage)
        {
            OriginalMessage = originalMessage;
            MyDeviceType = deviceType;
            MyUDN = udn;
            MyFriendlyName = friendlyname;
            MyManufacturerUniformResourceLocator = manufacturerURL;
            MyManufacturer = manufacturer;
            MyModelName = modelName;
            MyModelUniformResourceLocator = modelURL;
            MyModelNumber = modelNumber;
            MyModelDescription = modelDescription;
            MySerialNumber = serialNumber;
            MyEPC = epc;
            MyServiceList = services;
            MyDeviceIndex = deviceindex;
        }

        /// <summary>
        /// Returns the base type Description but always builds a DeviceDescription. Fields at level
        /// 0, indices 0–4 and 6, are required; indices 5 and 7–11 are optional; and index 12, the
        /// service list header, is required. Each optional check reuses the line already read when
        /// its index does not match.
        /// </summary>
        internal static Description MakeDescription(string message)
        {

            try
            {
                // Only one leading CRLF pair is removed; a lone "\n" or "\r" is left in place.
                if (message.StartsWith("\x0d\x0a"))
                    message = message.Substring(2);
                DescriptionLine line;
                System.IO.StringReader reader = new System.IO.StringReader(message);
                var deviceindex = "";
                var devicetype = "";
                var udn = "";
                var friendlyname = "";
                var manufacturer = "";
                string manufacturerURL = null;
                var modelName = "";
                string modelURL = null;
                var modelNumber = "";
                var modelDescription = "";
                var serialNumber = "";
                var epc = "";
                List<Service> services = new List<Service>();

                // These service values are reused for each service in the loop; serviceUTV is
                // reset after each Add so that one service's UTV does not carry over to the next.
                var serviceIndex = "";
                var serviceType = "";
                var serviceId = "";
                var serviceUTV = "";
                // An empty or missing comment passes the name check, so only the level and index
                // are enforced. A line with a different name at the right index still throws.
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 0)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "X_DeviceIndex")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'X_DeviceIndex' but was '" + line.Comment + "'");
                deviceindex = line.Value;
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 1)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "deviceType")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'deviceType' but was '" + line.Comment + "'");
                devicetype = line.Value;
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 2)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "UDN")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'UDN' but was '" + line.Comment + "'");
                udn = line.Value;
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 3)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "friendlyName")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'friendlyName' but was '" + line.Comment + "'");
                friendlyname = line.Value;
                line = new DescriptionLine(reader.ReadLine());
                if (line.Level != 0 || line.Index != 4)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "manufacturer")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'manufacturer' but was '" + line.Comment + "'");
                manufacturer = line.Value;


                //optional entry
                line = new DescriptionLine(reader.ReadLine());
                // Takes a level 0, index 5 line as manufacturerURL and reads the next line.
                // Otherwise the current line is kept and must be index 6. Example: indices 4 then
                // 6 give manufacturerURL = null and modelName from the index 6 line.
                if (line.Level == 0 && line.Index == 5)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "manufacturerURL")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'manufacturerURL' but was '" + line.Comment + "'");
                    manufacturerURL = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                if (line.Level != 0 || line.Index != 6)
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "modelName")
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'modelName' but was '" + line.Comment + "'");
                modelName = line.Value;
                //optional
                line = new DescriptionLine(reader.ReadLine());
                // Indices 7 to 11 are each optional but must come in ascending order. Example: an
                // index 9 line followed by an index 8 line consumes index 9, skips 10 and 11, and
                // then throws at the index 12 check with the index 8 line's RawLine.
                if (line.Level == 0 && line.Index == 7)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "modelNumber")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'modelNumber' but was '" + line.Comment + "'");
                    modelNumber = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                if (line.Level == 0 && line.Index == 8)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "modelDescription")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'modelDescription' but was '" + line.Comment + "'");
                    modelDescription = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                //optional
                if (line.Level == 0 && line.Index == 9)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "modelURL")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'modelURL' but was '" + line.Comment + "'");
                    modelURL = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                //optional
                if (line.Level == 0 && line.Index == 10)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "serialNumber")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'serialNumber' but was '" + line.Comment + "'");
                    serialNumber = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                if (line.Level == 0 && line.Index == 11)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "EPC")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'EPC' but was '" + line.Comment + "'");
                    epc = line.Value;
                    line = new DescriptionLine(reader.ReadLine());
                }
                // The serviceList header is required at index 12 and must have an empty value; any
                // other line here throws.
                if (line.Level == 0 && line.Index == 12)
                {
                    if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "serviceList")
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'serviceList' but was '" + line.Comment + "'");
                    if (!String.IsNullOrEmpty(line.Value))
                        throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "serviceList item mustn't have a value");

                    line = new DescriptionLine(reader.ReadLine());
                    // The loop ends only when line is set to null, which happens only when the
                    // reader runs out right after a serviceId or UTV line.
                    while (line != null)
                    {
                        // Each service must start at level 1, index 0. A level 0 line after the
                        // list, or a service that is missing a field, throws here or at the next
                        // check.
                        if (line.Level != 1 || line.Index != 0)
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                        if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "X_ServiceIndex")
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'X_ServiceIndex' but was '" + line.Comment + "'");
                        serviceIndex = line.Value;
                        line = new DescriptionLine(reader.ReadLine());
                        if (line.Level != 1 || line.Index != 1)
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                        if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "serviceType")
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'serviceType' but was '" + line.Comment + "'");
                        serviceType = line.Value;
                        line = new DescriptionLine(reader.ReadLine());
                        if (line.Level != 1 || line.Index != 2)
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);
                        if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "serviceId")
                            throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'serviceId' but was '" + line.Comment + "'");
                        serviceId = line.Value;
                        // Reads the raw string so that end of input can be detected before a
                        // DescriptionLine is built from it.
                        var at = reader.ReadLine();
                        if (at != null)
                        {
                            line = new DescriptionLine(at);
                            // If this line is not a UTV line, it is kept as line and checked at
                            // the top of the loop as the start of the next service.
                            if (line.Level == 1 && line.Index == 3)
                            {
                                if (!String.IsNullOrEmpty(line.Comment) && line.Comment != "UTV")
                                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, "expected 'UTV' but was '" + line.Comment + "'");
                                serviceUTV = line.Value;
                                at = reader.ReadLine();
                                if (at != null)
                                    line = new DescriptionLine(at);
                                else
                                    line = null;
                            }
                            // Int32.Parse throws on a non-numeric or out-of-range index; the catch
                            // below turns that into a DescriptionParsingError. Example: two
                            // services, where the first has a UTV and the second ends the message
                            // after its serviceId, are added here and then at 314.
                            services.Add(new Service(Int32.Parse(serviceIndex), serviceType, serviceId, serviceUTV));
                            // Clears the UTV so that a following service without a UTV line gets
                            // "".
                            serviceUTV = "";
                        }
                        else
                        {
                            // The input ends right after serviceId. serviceUTV is "" here, because
                            // it was cleared after any earlier service.
                            services.Add(new Service(Int32.Parse(serviceIndex), serviceType, serviceId, serviceUTV));
                            line = null;
                        }
                    }
                }
                else
                    throw new Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, line.RawLine);

                // Passes the stripped message, which becomes OriginalMessage.
                return new DeviceDescription(deviceindex, devicetype, udn, friendlyname, manufacturer, manufacturerURL
                    , modelName, modelURL, modelNumber, modelDescription, serialNumber, epc, services, message);
            }
            catch (System.Exception ex)
            {
                // XDOPExceptions are rethrown as they are. Any other exception is replaced by one
                // carrying DescriptionParsingError and only the original exception's message text.
                if (ex is XDOP.Core.Exception.XDOPException)
                    throw;
                else
                    throw new XDOP.Core.Exception.XDOPException(Exception.ErrorCodeEnum.DescriptionParsingError, ex.Message);
            }
        }


    }
}
