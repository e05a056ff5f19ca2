/*
 * Turns a finished workout into one XML string and reads such a string or file back. CreateRunXML
 * pulls header texts, summary steps, chart and Poincaré images, screenshots, rating points and
 * per-record data from the running singletons and writes them under a Workout root element.
 * LoadFromXML reads the same element names back into a WorkoutDataXML struct, two image streams,
 * the summary list and an estimated altitude difference. The two methods must stay in step: a name
 * written by one is the name the other looks for, and header values are stored as formatted
 * display strings with units, so they come back as strings. Loading reports any exception as a
 * false return instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using MCU_VI.Logic.BaseUnits;

using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;

using MCU_VI.Logic.Control;
using MCU_VI.Logic.Tests;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Communication;
using static MCU_VI.Logic.Control.BasicProfile;
using MCU_VI.Logic.Communication.Protocols.TrainingsServer;

namespace MCU_VI.Logic.Recording
{
    /// <summary>
    /// Static helpers only; no instance state is kept between a write and a later load.
    /// </summary>
    class Workout_xml
    {
        /// <summary>
        /// Holds what LoadFromXML read; most header fields are the display strings exactly as
        /// CreateRunXML formatted them, units included.
        /// </summary>
        public struct WorkoutDataXML
        {
            /// <summary>
            /// Rebuilt from the OLE Automation date number stored in the CreationDate attribute.
            /// </summary>
            public DateTime WorkoutDate;
            public OptionsManagement.DeviceTypeEnum DeviceType;

            public String reportLines;
            /// <summary>
            /// Stays null when the document has no Personal/Logo element.
            /// </summary>
            public Byte[] OwnLogo;

            public String NFC_Name;
            public String pTotalTime;
            public String pModelName;
            public String pTotalDistance;
            public String pSerialNumber;
            public String pTotalAltitudeDiff;
            public String pGUIversion;
            public String pMaxSpeedElevation;
            public String pMSRversion;
            public String pAVGSpeedElevation;
            public String pFIVersion;
            public String pAveragePace;
            public String pExerciseStartTime;
            public String pMinHR_HRV;
            public String pModeStart;
            public String pMaxHR_HRV;
            public String Steps;
            public String pAVG_HRV;
            public String Cadence;
            public String FootStepLength;

            /// <summary>
            /// All four are empty and ukkresult is zero when the document has no ukk500m element.
            /// </summary>
            public String ukk500;
            public String ukk1000;
            public String ukk1500;
            public String ukk2000;
            public double ukkresult;

            public SpecialProfile specialProfileIndicator;
            /// <summary>
            /// Keyed by the rating's time attribute; left null when loading with loadDataOnly.
            /// </summary>
            public Dictionary<int, RatingValue> RatingScalePoints;

            /// <summary>
            /// Decoded screenshot images in document order; left null when loading with
            /// loadDataOnly.
            /// </summary>
            public List<Byte[]> Screens;

            public List<WorkoutRecord> records;
        }

        // Load Workout.xml File
        public static bool LoadFromXML(string xml, out System.IO.MemoryStream streamChart, out System.IO.MemoryStream streamPoincare, out WorkoutDataXML data, bool xmlIsAlreadyXml, out double altitudeDiffFile, out List<CurrentWorkoutValuesType> sumValues, bool loadDataOnly = false)
        {
            // Every out parameter gets a defined value before the try block, so a caller still
            // sees null streams, an empty summary list and a default struct when the method
            // returns false.
            altitudeDiffFile = 0;

            streamChart = null;
            streamPoincare = null;
            sumValues = new List<CurrentWorkoutValuesType>();
            data = new WorkoutDataXML();

            try
            {
                XmlDocument doc = new XmlDocument();

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // With no resolver and DTDs prohibited, a document that carries a DOCTYPE throws
                // while loading, and the method returns false.
                readerSettings.XmlResolver = null;
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;

                // When xmlIsAlreadyXml is true the xml argument is the document text itself;
                // otherwise it is a path and the whole file is read first.
                using (StringReader sreader = new StringReader((xmlIsAlreadyXml ? xml : File.ReadAllText(xml))))
                    using (XmlReader reader = XmlReader.Create(sreader, readerSettings))
                        doc.Load(reader);

                // The path is relative to the document, so Workout must be the root element; if it
                // is missing, the null result makes the next line throw and the load fails.
                XmlNode workoutXML = doc.SelectSingleNode("Workout");
                // Parsed with the same format provider CreateRunXML uses to write the number, so
                // the decimal separator matches.
                data.WorkoutDate = DateTime.FromOADate(Double.Parse(workoutXML.Attributes["CreationDate"].InnerText, GuiHelper.ifo));
                // The attribute must be an enum member name, which is what ToString writes on
                // save.
                data.DeviceType = (OptionsManagement.DeviceTypeEnum)Enum.Parse(typeof(OptionsManagement.DeviceTypeEnum), workoutXML.Attributes["deviceType"].InnerText);

                data.reportLines = workoutXML.SelectSingleNode("Personal/ReportLines").InnerText;

                XmlNode imgLogoNode = workoutXML.SelectSingleNode("Personal/Logo");
                if (imgLogoNode != null)
                    data.OwnLogo = Convert.FromBase64String(imgLogoNode.InnerText);

                // Every header element read below, except the ukk group, is required; one missing
                // element throws on InnerText and the whole load returns false.
                XmlNode nodeHeaderValues = workoutXML.SelectSingleNode("HeaderValues");
                data.NFC_Name = nodeHeaderValues.SelectSingleNode("pNFC_Name").InnerText;
                data.pTotalTime = nodeHeaderValues.SelectSingleNode("pTotalTime").InnerText;
                data.pModelName = nodeHeaderValues.SelectSingleNode("pModelName").InnerText;
                data.pTotalDistance = nodeHeaderValues.SelectSingleNode("pTotalDistance").InnerText;
                data.pSerialNumber = nodeHeaderValues.SelectSingleNode("pSerialNumber").InnerText;
                data.pTotalAltitudeDiff = nodeHeaderValues.SelectSingleNode("pTotalAltitudeDiff").InnerText;
                data.pGUIversion = nodeHeaderValues.SelectSingleNode("pGUIversion").InnerText;
                data.pMaxSpeedElevation = nodeHeaderValues.SelectSingleNode("pMaxSpeedElevation").InnerText;
                data.pMSRversion = nodeHeaderValues.SelectSingleNode("pMSRversion").InnerText;
                data.pAVGSpeedElevation = nodeHeaderValues.SelectSingleNode("pAVGSpeedElevation").InnerText;
                data.pFIVersion = nodeHeaderValues.SelectSingleNode("pFIVersion").InnerText;
                data.pAveragePace = nodeHeaderValues.SelectSingleNode("pAveragePace").InnerText;
                data.pExerciseStartTime = nodeHeaderValues.SelectSingleNode("pExerciseStartTime").InnerText;
                data.pMinHR_HRV = nodeHeaderValues.SelectSingleNode("pMinHR_HRV").InnerText;
                data.pModeStart = nodeHeaderValues.SelectSingleNode("pModeStart").InnerText;
                data.pMaxHR_HRV = nodeHeaderValues.SelectSingleNode("pMaxHR_HRV").InnerText;
                data.Steps = nodeHeaderValues.SelectSingleNode("Steps").InnerText;
                data.specialProfileIndicator = (SpecialProfile)Enum.Parse(typeof(SpecialProfile), nodeHeaderValues.SelectSingleNode("specialProfileIndicator").InnerXml);
                data.pAVG_HRV = nodeHeaderValues.SelectSingleNode("pAVG_HRV").InnerText;
                data.Cadence = nodeHeaderValues.SelectSingleNode("Cadence").InnerText;
                data.FootStepLength = nodeHeaderValues.SelectSingleNode("FootStepLength").InnerText;

                //UKK
                if (nodeHeaderValues.SelectSingleNode("ukk500m") != null)
                {
                    data.ukk500 = nodeHeaderValues.SelectSingleNode("ukk500m").InnerText;
                    data.ukk1000 = nodeHeaderValues.SelectSingleNode("ukk1000m").InnerText;
                    data.ukk1500 = nodeHeaderValues.SelectSingleNode("ukk1500m").InnerText;
                    data.ukk2000 = nodeHeaderValues.SelectSingleNode("ukk2000m").InnerText;
                    // Parsed with the current culture, the same culture the "N3" format uses when
                    // writing, so group and decimal separators agree.
                    data.ukkresult = Double.Parse(nodeHeaderValues.SelectSingleNode("ukkresult").InnerText);
                }
                else
                {
                    data.ukk500 = "";
                    data.ukk1000 = "";
                    data.ukk1500 = "";
                    data.ukk2000 = "";
                    data.ukkresult = 0;
                }

                // Optional; without it sumValues stays empty.
                XmlNode sumValuesXML = workoutXML.SelectSingleNode("SumValuesSteps");
                Dictionary<int, CurrentWorkoutValuesType> readIn = new Dictionary<int, CurrentWorkoutValuesType>();

                if (sumValuesXML != null)
                {
                    foreach (XmlNode node in sumValuesXML.ChildNodes)
                    {
                        int i;
                        // FromXML hands back the index that ToXML stored for this entry.
                        CurrentWorkoutValuesType val = CurrentWorkoutValuesType.FromXML(node, out i);
                        // A repeated index makes Add throw, and the load fails.
                        readIn.Add(i, val);
                    }
                    // Rebuilds the list in index order 0..Count-1, so the indices must be
                    // contiguous: indices 0, 1 and 3 give Count 3, readIn[2] does not exist, and
                    // the lookup throws.
                    for (int i = 0; i < readIn.Count; i++)
                        sumValues.Add(readIn[i]);
                }

                // With loadDataOnly the chart, Poincaré image, screenshots and ratings are
                // skipped, so both streams stay null and Screens and RatingScalePoints stay null.
                if (loadDataOnly == false)
                {
                    byte[] ChartImage = Convert.FromBase64String(workoutXML.SelectSingleNode("Chart").InnerText);
                    byte[] PoincareImage = Convert.FromBase64String(workoutXML.SelectSingleNode("Poincare").InnerText);

                    // Each stream wraps its decoded array; the caller receives the streams and is
                    // responsible for disposing them.
                    streamChart = new System.IO.MemoryStream(ChartImage);
                    streamPoincare = new System.IO.MemoryStream(PoincareImage);

                    data.Screens = new List<byte[]>();
                    XmlNodeList screenShotNodes = workoutXML.SelectNodes("Screens/shot");
                    foreach (XmlNode screenshotNode in screenShotNodes)
                        data.Screens.Add(Convert.FromBase64String(screenshotNode.InnerText));

                    data.RatingScalePoints = new Dictionary<int, RatingValue>();
                    XmlNodeList ratingValuesNodes = workoutXML.SelectNodes("RatingScaleValues/RatingValue");
                    foreach (XmlNode ratingValueNode in ratingValuesNodes)
                    {
                        // Both the time and scale attributes must be integers; a missing attribute
                        // or bad number throws and fails the load.
                        int time = int.Parse(ratingValueNode.Attributes["time"].Value);
                        RatingValue value = new RatingValue((RatingScale.Scale)int.Parse(ratingValueNode.Attributes["scale"].Value), time, int.Parse(ratingValueNode.InnerText));
                        // Two ratings with the same time make Add throw, so the load returns
                        // false.
                        data.RatingScalePoints.Add(time, value);
                    }
                }

                data.records = new List<WorkoutRecord>();

                // Records are read on every load, including loadDataOnly; the flag only changes
                // the second argument passed to FromParaControl.
                XmlNodeList lineNodes = workoutXML.SelectNodes("secs/rec");
                foreach (XmlNode recnode in lineNodes)
                {
                    data.records.Add(WorkoutRecord.FromParaControl(recnode.InnerText, !loadDataOnly));
                    // Each record adds speed in m/s times the grade as a fraction, so 2.5 m/s at 4
                    // % adds 0.1. Records without a speed are skipped.
                    if (data.records.Last().Speed != null && data.records.Last().ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) > 0)
                        altitudeDiffFile += Math.Abs(data.records.Last().Speed.GetValue(SpeedValue.UnitType.ms) * data.records.Last().ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100.0);
                    else if (data.records.Last().Speed != null)
                        altitudeDiffFile -= Math.Abs(data.records.Last().Speed.GetValue(SpeedValue.UnitType.ms) * data.records.Last().ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100.0);
                }
            }
            catch (Exception) { return false; }

            return true;
        }

        // Create Workout XML File
        public static String CreateRunXML(MemoryStream streamChart, MemoryStream streamPoincare)
        {
            // The result is taken from the StringBuilder as a string; nothing is written to disk
            // here.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Async = false;
            settings.Indent = true;

            StringBuilder xmlBuilder = new StringBuilder();

            using (XmlWriter xml = XmlWriter.Create(xmlBuilder, settings))
            {
                xml.WriteStartDocument();
                xml.WriteStartElement("Workout");
                xml.WriteAttributeString("Version", "1");
                // Written as an OLE Automation date number with GuiHelper.ifo, matching the
                // provider LoadFromXML parses it with.
                xml.WriteAttributeString("CreationDate", DateTime.Now.ToOADate().ToString(GuiHelper.ifo));
                // The enum name written here is parsed back with Enum.Parse on load.
                xml.WriteAttributeString("deviceType", OptionsManagement.DeviceType.ToString());

                // Personalisation 
                xml.WriteStartElement("Personal");
                xml.WriteStartElement("ReportLines");
                xml.WriteValue(PersonalisationSettings.OwnerReportHeader);
                xml.WriteEndElement();

                // The Logo element is only written when the logo file exists; the loader treats
                // its absence as no logo.
                if (File.Exists(PersonalisationSettings.PathReportLogo))
                {
                    xml.WriteStartElement("Logo");
                    xml.WriteValue(Convert.ToBase64String(File.ReadAllBytes(PersonalisationSettings.PathReportLogo)));
                    xml.WriteEndElement();
                }

                xml.WriteEndElement();

                // Workout Summary Header Values
                xml.WriteStartElement("HeaderValues");
                // Holds the training-server ID while logged in, otherwise "-".
                xml.WriteElementString("pNFC_Name", TrainingsServerManagement.GetInstance.IsLoggedIn ? TrainingsServerManagement.GetInstance.ID : "-");
                xml.WriteElementString("pTotalTime", TimeValueConverter.FormatTime(WorkoutRecording.GetInstance.GetLastRecord.Time) + " " + TimeValueConverter.GetUnitStringForTime((uint)WorkoutRecording.GetInstance.GetLastRecord.Time));
                xml.WriteElementString("pModelName", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value);
                // One decimal when the current distance unit is metres, three for any other unit.
                xml.WriteElementString("pTotalDistance", WorkoutRecording.GetInstance.GetLastRecord.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 1 : 3) + " " + DistanceValue.GetCurrentUnitString());
                xml.WriteElementString("pSerialNumber", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value);
                // On a bicycle ergometer this and the other running-only fields are written as
                // empty strings, but the elements are still written, so the loader, which requires
                // them, still finds them.
                xml.WriteElementString("pTotalAltitudeDiff", (OptionsManagement.IsBicycleErgometer ? "" : BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValueString(DistanceValue.DistanceUnitEnum.m, 1) + " m"));
                xml.WriteElementString("pGUIversion", OptionsManagement.SoftwareVersion);
                // Header statistics come from the first summary entry, so CurrentSummValues must
                // hold at least one entry when this runs.
                xml.WriteElementString("pMaxSpeedElevation", (OptionsManagement.IsBicycleErgometer ? "" : WorkoutRecording.GetInstance.CurrentSummValues[0].MaxSpeed.GetValueStringForCurrentUnit(1) + " " + SpeedValue.GetCurrentUnitString() + " / " + WorkoutRecording.GetInstance.CurrentSummValues[0].MaxElevation.GetValueStringForCurrentUnit(1) + " " + ElevationValue.GetCurrentUnitString()));
                xml.WriteElementString("pMSRversion", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString))).Value);
                xml.WriteElementString("pAVGSpeedElevation", (OptionsManagement.IsBicycleErgometer ? "" : WorkoutRecording.GetInstance.CurrentSummValues[0].AvgSpeed.GetValueStringForCurrentUnit(1) + " " + SpeedValue.GetCurrentUnitString() + " / " + WorkoutRecording.GetInstance.CurrentSummValues[0].AvgElevation.GetValueStringForCurrentUnit(1) + " " + ElevationValue.GetCurrentUnitString()));
                xml.WriteElementString("pFIVersion", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiVersion_159, typeof(OptionString))).Value);
                // Time divided by distance in kilometres; zero distance with a non-zero time
                // yields infinity, which is written as "n/a".
                double _averagePace = WorkoutRecording.GetInstance.GetLastRecord.Time / WorkoutRecording.GetInstance.GetLastRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.km);
                if (Double.IsInfinity(_averagePace))
                    xml.WriteElementString("pAveragePace", "n/a");
                else
                    xml.WriteElementString("pAveragePace", (OptionsManagement.IsBicycleErgometer ? "" : TimeValueConverter.FormatTime((int)_averagePace + 1) + " " + TimeValueConverter.GetUnitStringForTime((uint)_averagePace + 1)));
                xml.WriteElementString("specialProfileIndicator", BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator.ToString());
                // StartOfRun is nullable; an empty string is written when no start time is known.
                xml.WriteElementString("pExerciseStartTime", RMControl.GetInstance.CurrentWorkoutInfo.StartOfRun != null ? RMControl.GetInstance.CurrentWorkoutInfo.StartOfRun.Value.ToString("dd.MM.yyyy HH:mm:ss") : "");
                xml.WriteElementString("pMinHR_HRV", WorkoutRecording.GetInstance.CurrentSummValues[0].MinHeartRate.ToString() + " bpm" + " / " + WorkoutRecording.GetInstance.CurrentSummValues[0].MinHRV.ToString() + " ms");
                // Line breaks in the start mode text become spaces so the value stays on one line.
                xml.WriteElementString("pModeStart", BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " "));
                xml.WriteElementString("pMaxHR_HRV", WorkoutRecording.GetInstance.CurrentSummValues[0].MaxHeartRate.ToString() + " bpm" + " / " + WorkoutRecording.GetInstance.CurrentSummValues[0].MaxHRV.ToString() + " ms");
                xml.WriteElementString("Steps", (OptionsManagement.IsBicycleErgometer ? "" : WorkoutRecording.GetInstance.GetLastRecord.Steps.ToString()));
                xml.WriteElementString("pAVG_HRV", WorkoutRecording.GetInstance.CurrentSummValues[0].AvgHeartRate.ToString() + " bpm" + " / " + WorkoutRecording.GetInstance.CurrentSummValues[0].AvgHRV.ToString() + " ms");
                // Three lines joined with Environment.NewLine: minimum, average rounded to a whole
                // number by "N0", and maximum.
                xml.WriteElementString("Cadence", "min: " + WorkoutRecording.GetInstance.CurrentSummValues[0].MinStepCadence.ToString() + " 1/min" + Environment.NewLine + "Ø: " + WorkoutRecording.GetInstance.CurrentSummValues[0].AvgStepCadence.ToString("N0") + " 1/min" + Environment.NewLine + "max: " + WorkoutRecording.GetInstance.CurrentSummValues[0].MaxStepCadence.ToString() + " 1/min");
                xml.WriteElementString("FootStepLength", (OptionsManagement.IsBicycleErgometer ? "" : "min: " + WorkoutRecording.GetInstance.CurrentSummValues[0].MinStepLength.ToString() + " cm" + Environment.NewLine + "Ø: " + WorkoutRecording.GetInstance.CurrentSummValues[0].AvgStepLength.ToString("N0") + " cm" + Environment.NewLine + "max: " + WorkoutRecording.GetInstance.CurrentSummValues[0].MaxStepLength.ToString() + " cm"));

                // The ukk elements exist only for a UKK profile; LoadFromXML checks ukk500m to
                // decide whether to read this group.
                if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == SpecialProfile.UKK)
                {
                    // A time of zero is written as "-"; otherwise the formatted time with its unit
                    // and the heart rate in brackets.
                    xml.WriteElementString("ukk500m", Test_UKK.GetInstance.Time500 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time500) + " " + TimeValueConverter.GetUnitStringForTime(Test_UKK.GetInstance.Time500) + " (" + Test_UKK.GetInstance.HeartRate500 + " bpm" + ")");
                    xml.WriteElementString("ukk1000m", Test_UKK.GetInstance.Time1000 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time1000) + " " + TimeValueConverter.GetUnitStringForTime(Test_UKK.GetInstance.Time1000) + " (" + Test_UKK.GetInstance.HeartRate1000 + " bpm" + ")");
                    xml.WriteElementString("ukk1500m", Test_UKK.GetInstance.Time1500 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time1500) + " " + TimeValueConverter.GetUnitStringForTime(Test_UKK.GetInstance.Time1500) + " (" + Test_UKK.GetInstance.HeartRate1500 + " bpm" + ")");
                    xml.WriteElementString("ukk2000m", Test_UKK.GetInstance.Time2000 == 0 ? "-" : TimeValueConverter.FormatTime(Test_UKK.GetInstance.Time2000) + " " + TimeValueConverter.GetUnitStringForTime(Test_UKK.GetInstance.Time2000) + " (" + Test_UKK.GetInstance.HeartRate2000 + " bpm" + ")");
                    // Three decimals in the current culture, the same culture the loader parses it
                    // with.
                    xml.WriteElementString("ukkresult", Test_UKK.GetInstance.Index.ToString("N3"));
                }

                xml.WriteEndElement();

                xml.WriteStartElement("SumValuesSteps");
                // The running index given to ToXML is what LoadFromXML uses to put the summary
                // entries back in order.
                int i = 0;
                foreach (CurrentWorkoutValuesType curval in WorkoutRecording.GetInstance.CurrentSummValues)
                {
                    curval.ToXML(xml, i);
                    i++;
                }
                xml.WriteEndElement();

                xml.WriteStartElement("Chart");
                // ToArray copies the whole stream content regardless of the stream's current
                // position.
                xml.WriteValue(Convert.ToBase64String(streamChart.ToArray()));
                xml.WriteEndElement();

                xml.WriteStartElement("Poincare");
                xml.WriteValue(Convert.ToBase64String(streamPoincare.ToArray()));
                xml.WriteEndElement();

                xml.WriteStartElement("Screens");
                // Each stored screenshot path is read from disk; there is no catch in this method,
                // so an unreadable file throws to the caller.
                foreach (String shotpath in Screenshot.Instance.ImagesOfCurrentWorkout)
                {
                    xml.WriteStartElement("shot");
                    xml.WriteValue(Convert.ToBase64String(File.ReadAllBytes(shotpath)));
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();

                xml.WriteStartElement("RatingScaleValues");
                // LoadFromXML expects RatingValue children here with time and scale attributes and
                // an integer value as text.
                RatingScale.Instance.CreateScalePointXML(xml);
                xml.WriteEndElement();

                xml.WriteStartElement("secs");
                // WriteRaw inserts the text without escaping, so it must already be well-formed
                // rec elements, which the loader reads from secs/rec.
                xml.WriteRaw(WorkoutRecording.GetInstance.GetCSVXML());
                xml.WriteEndElement();

                xml.WriteEndElement();
                xml.WriteEndDocument();

                // Closing flushes the writer into the StringBuilder; reading the builder before
                // that could return incomplete XML.
                xml.Close();

                return xmlBuilder.ToString();
            }
        }
    }
}
