/*
 * Turns GPS track text into distance-based training profiles. ReadAndConvertGPX parses a GPX or
 * KML string into tracks of segments of points. CreateProfile walks consecutive points across all
 * tracks and builds a step per leg, using the great-circle length from CalculateDistance and the
 * slope in percent. SmoothDistanceProfile merges adjacent distance steps whose slopes differ
 * little. OptionsManagement.IsBicycleErgometer decides whether steps are torque-controlled or
 * elevation-based.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Xml;


namespace MCU_VI.Logic.Control.Basic
{
    class GPX
    {
        /// <summary>
        /// Accumulates step distances into a run and emits the run only when a step's slope differs
        /// from the run's slope by more than elevationDifference and the run already exceeds
        /// minInterval. The first run starts at 0 %, not at the first step's slope. Example: three
        /// 100 m steps at 2, 2.5 and 6 %, with difference 3 and interval 150, give 200 m at 0 % and
        /// then 100 m at 6 %.
        /// </summary>
        public static BasicProfile SmoothDistanceProfile(BasicProfile profile, double elevationDifference, double minInterval)
        {
            var steps = new System.Collections.ObjectModel.ObservableCollection<BasicProfileStep>();
            int dist = 0;
            double elevationPercent = 0.0;

            foreach (var bps in profile.ProfileSteps)
            {
                // A single step that is not a distance-based RMProfileStepStandard rejects the
                // whole profile with null.
                if (bps.Interval.Type != IntervalType.TypeEnum.Distance || bps as RMProfileStepStandard == null)
                    return null;

                var ps = bps as RMProfileStepStandard;
                // A step without an elevation value never starts a new run; its distance is simply
                // added to the current one.
                if (ps.ElevationValue != null &&  Math.Abs(ps.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent) - elevationPercent) > elevationDifference && dist > minInterval)
                {
                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, dist), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(elevationPercent), null, null, false));
                    // The step that broke the run becomes the start of the next run, with its own
                    // distance and slope.
                    dist = ps.Interval.Value;
                    elevationPercent = ps.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                }
                else
                {
                    dist += ps.Interval.Value;
                }
            }

            // Flushes the last run; an empty source profile yields no steps.
            if (dist > 0)
                steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, dist), BasicProfileStep.PhaseEnum.Main, false, null, new ElevationValue(elevationPercent), null, null, false));

            return new BasicProfile(profile.Name, profile.Description, steps, profile.Creator, profile.CreationDate, profile.SpecialProfileIndicator,
                profile.PerturbationIndex, profile.PerturbationShortCut, profile.CurrentRunningDirectionIsForward, profile.IsFavorite);
        }


        /// <summary>
        /// Maps slope linearly from 6 at 0 % to 60 at 30 %, capped above 30 %; e.g. 10 % gives
        /// 10*54/30+6 = 24. Negative slopes are not capped, so -5 % gives -3.
        /// </summary>
        static double GetTorqueForElevation(double elevationPercent)
        {
            if (elevationPercent > 30)
                elevationPercent = 30;
            return elevationPercent * 54 / 30 + 6;
        }


        public static BasicProfile CreateProfile(List<GPXTrack> tracks)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            Dictionary<string, string> descript = new Dictionary<string, string>();
            var steps = new System.Collections.ObjectModel.ObservableCollection<BasicProfileStep>();

            names.Add("de", "importiertes GPX Profil");
            names.Add("en", "imported GPX profile");
            descript.Add("de", "n/a");
            descript.Add("en", "n/a");


            // A latitude of 0 marks "no previous point", so the first point only seeds p1. A real
            // point exactly on the equator is treated the same way, and the leg that ends there is
            // skipped.
            GPXTrackPoint p1 = new GPXTrackPoint( 0, 0, 0);
            foreach (GPXTrack track in tracks)
            {
                foreach (GPXTrackSegment segment in track.Points)
                {
                    foreach (GPXTrackPoint p2 in segment.Points)
                    {
                        if (p1.Lat != 0)
                        {
                            // Repeated positions create no step, because they would have zero
                            // distance.
                            if (p1.Lat != p2.Lat || p1.Lon != p2.Lon)
                            {
                                int distance = CalculateDistance(p1, p2);
                                double deltaElevation = p2.Elevation - p1.Elevation;
                                double elevationPercent = 0.0;
                                // Slope is rise over run times 100; e.g. 5 m up over 100 m gives 5
                                // %.
                                if (deltaElevation != 0 && distance != 0)
                                    elevationPercent = deltaElevation / distance * 100;

                                // Only the first RMProfileStepStandard gets a start speed of 0.5
                                // km/h and an acceleration of 2.0; later steps pass null.
                                if (OptionsManagement.IsBicycleErgometer)
                                    steps.Add(new BEProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, distance), BasicProfileStep.PhaseEnum.Main, null, GetTorqueForElevation(elevationPercent), null, null, false, BEProfileStepStandard.StepControlMode.Torque, null));
                                else
                                    steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, distance), BasicProfileStep.PhaseEnum.Main, false, steps.Count == 0 ? new SpeedValue(0.5, SpeedValue.UnitType.kmh) : null, new ElevationValue(elevationPercent), steps.Count == 0 ? new AccelerationValue(2.0f) : null, null, false));
                            }
                        }
                        // p1 carries over segment and track boundaries, so the jump from one
                        // segment's end to the next segment's start also becomes a step.
                        p1 = p2;
                    }
                }
            }
            return new BasicProfile(names, descript , steps, "Example Fitness", "2021", BasicProfile.SpecialProfile.None, -1, null, true, false);
        }


        /// <summary>
        /// converts a gpx in a obslete gpx version is supported.  re-export as gpx-doument in google earth
        /// </summary>
        public static List<GPXTrack> ReadAndConvertGPX(string gpx)
        {
            try
            {
                // Fixes '.' as the decimal separator so coordinates parse the same under any
                // current culture.
                var format = new System.Globalization.NumberFormatInfo();
                format.NumberDecimalSeparator = ".";
                format.NumberGroupSeparator = "";

                List<GPXTrack> tracks = new List<GPXTrack>();

                XmlDocument doc = new XmlDocument();
             
                // Loads through a reader with DTD processing prohibited and no resolver, so the
                // document cannot pull in external entities.
                using (XmlTextReader xtr = new XmlTextReader(gpx, XmlNodeType.Document, null)
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    Namespaces = false
                })
                {
                    doc.Load(xtr);
                }

                doc.LoadXml(gpx);
                // Matching on local-name() ignores namespaces; a kml element anywhere selects the
                // KML branch.
                if (doc.SelectSingleNode("//*[local-name() = 'kml']") != null)
                {
                    foreach (XmlNode placemark in doc.SelectNodes("//*[local-name() = 'Placemark']"))
                    {
                        List<GPXTrackSegment> trackSegments = new List<GPXTrackSegment>();
                        // Each LineString becomes one segment; a Placemark without one still adds
                        // a track with no segments.
                        foreach(XmlNode l in placemark.SelectNodes("*[local-name() = 'LineString']"))
                        {
                            List<GPXTrackPoint> points = new List<GPXTrackPoint>();
                            // KML coordinates are whitespace-separated tuples "lon,lat[,alt]" with
                            // longitude first; e.g. "8.5,47.3,410" gives lat 47.3, lon 8.5,
                            // elevation 410.
                            foreach (string s in l.SelectSingleNode("*[local-name() = 'coordinates']").InnerText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string[] tmp = s.Split(',');
                                double lattitude = Convert.ToDouble(tmp[1], format);
                                double longitude = Convert.ToDouble(tmp[0], format);
                                double elevation = 0;

                                if (tmp.Length > 2)
                                    elevation = Convert.ToDouble(tmp[2], format);
                                points.Add(new GPXTrackPoint(lattitude, longitude, elevation));
                            }
                            trackSegments.Add(new GPXTrackSegment("", points));
                        }

                        tracks.Add(new GPXTrack("", trackSegments));
                    }
                }
                else
                {
                    // GPX nests trkpt in trkseg in trk, with lat and lon as attributes and an
                    // optional ele child that defaults to 0.
                    foreach (XmlNode trk in doc.SelectNodes("//*[local-name() = 'trk']"))
                    {
                        List<GPXTrackSegment> trackSegments = new List<GPXTrackSegment>();
                        foreach (XmlNode trkSeg in trk.SelectNodes("*[local-name() = 'trkseg']"))
                        {
                            List<GPXTrackPoint> points = new List<GPXTrackPoint>();
                            foreach (XmlNode trkPt in trkSeg.SelectNodes("*[local-name() = 'trkpt']"))
                            {
                                // A trkpt without a lat or lon attribute throws here, and the
                                // catch below returns an empty list.
                                double lattitude = Convert.ToDouble(trkPt.Attributes["lat"].Value, format);
                                double longitude = Convert.ToDouble(trkPt.Attributes["lon"].Value, format);
                                double elevation = 0;
                                XmlNode n = trkPt.SelectSingleNode("*[local-name() = 'ele']");
                                if (n != null)
                                    elevation = Convert.ToDouble(n.InnerText, format);

                                points.Add(new GPXTrackPoint(lattitude, longitude, elevation));
                            }
                            trackSegments.Add(new GPXTrackSegment("", points));
                        }

                        tracks.Add(new GPXTrack("", trackSegments));
                    }
                }

                CreateProfile(tracks);

                return tracks;
            }
            catch(Exception ex)
            {
                // Any failure discards everything parsed so far and returns an empty list instead
                // of throwing.
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Error import gpx/kml profile: " + ex.Message);
                return new List<GPXTrack>();
            }
        }
        


        /// <summary>
        /// Despite its name, Points holds the segments of the track.
        /// </summary>
        public struct GPXTrack
        {
            public string Name;
            public List<GPXTrackSegment> Points;

            public GPXTrack(string name, List<GPXTrackSegment> points)
            {
                Name = name;
                Points = points;
            }
        }



        public struct GPXTrackSegment
        {
            public string Name;
            public List<GPXTrackPoint> Points;

            public GPXTrackSegment(string name, List<GPXTrackPoint> points)
            {
                Name = name;
                Points = points;
            }
        }


        /// <summary>
        /// Lat and Lon are the degrees as read from the file. Elevation is divided by metre
        /// distances in CreateProfile.
        /// </summary>
        public struct GPXTrackPoint
        {
            public double Lat;
            public double Lon;
            public double Elevation;

            public GPXTrackPoint(double lat, double lon, double elevation)
            {
                Lat = lat;
                Lon = lon;
                Elevation = elevation;
            }
        }




        private static double DegreesToRadians(double degrees)
        {
            return (degrees * Math.PI / 180);
        }

        /// <summary>
        /// Uses the spherical law of cosines on a sphere with a 40000 km circumference. The result
        /// is truncated to whole metres; e.g. one degree of latitude gives 40000/360 km, which is
        /// 111111 m.
        /// </summary>
        public static int CalculateDistance(GPXTrackPoint location1, GPXTrackPoint location2)
        {
            double circumferenceOfEarthInKm = 40000; // km

            double lat1 = DegreesToRadians(location1.Lat);
            double lng1 = DegreesToRadians(location1.Lon);
            double lat2 = DegreesToRadians(location2.Lat);
            double lng2 = DegreesToRadians(location2.Lon);

            double deltaLng = Math.Abs(lng1 - lng2);

            // Takes the shorter way around across the ±180° meridian.
            if (deltaLng > Math.PI)
            {
                deltaLng = (2 * Math.PI) - deltaLng;
            }

            // Clamping to [-1, 1] keeps rounding error from making Acos return NaN for nearly
            // identical points.
            double angleCalculation = Math.Acos(Math.Min(1.0, Math.Max(-1.0, Math.Sin(lat2) * Math.Sin(lat1) + Math.Cos(lat2) * Math.Cos(lat1) * Math.Cos(deltaLng))));

            double distanceInKm = ((circumferenceOfEarthInKm) * angleCalculation) / (2 * Math.PI);

            return (int)(distanceInKm * 1000);
        }

        /// <summary>
        /// Sums the truncated per-leg metres, so each leg can lose up to one metre; a list with
        /// fewer than two points gives 0.
        /// </summary>
        public static double CalculateDistance(List<GPXTrackPoint> locations)
        {
            double distance = 0;
            for (int i = 0; i < locations.Count - 1; i++)
            {
                var location1 = locations[i];
                var location2 = locations[i + 1];
                distance += CalculateDistance(location1, location2);

            }
            return distance;
        }
    }
}
