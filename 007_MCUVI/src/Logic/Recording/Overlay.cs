/*
 * Holds one recorded workout, loaded from a workout XML file, as a shared overlay so it can be
 * looked up against the running profile time or against a distance. LoadOverlay fills the record
 * list and the maximum altitude, then raises OverlayChanged. Clear empties the list and raises the
 * event again. The instance follows whichever RMControl instance is active and clears itself when
 * that instance's profile stops. Both lookups use the same binary search, which needs the records
 * ordered by time and by distance.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;
using System.Xml.Schema;

namespace MCU_VI.Logic.Recording
{
    internal class Overlay
	{
		/// <summary>
		/// After a load this is the same list object as data.records, so Clear empties both.
		/// </summary>
		public List<WorkoutRecord> CurrentOverlayRecords;

		public Workout_xml.WorkoutDataXML data;

		/// <summary>
		/// Maximum Altitude [m]
		/// </summary>
		private double MyMaxAltitude_m;

		/// <summary>
		/// Set before the load is tried, so it keeps the path even when LoadOverlay returns false.
		/// </summary>
		public static string OverlayFile = "";

		/// <summary>
		/// Construktor : Instanziierung / Schließen des Singleton-Pattern-Objekts
		/// </summary>
		private static Overlay MyInstance = null;

		private static object LockMe = new object();

		public event EventHandler OverlayChanged;

		private Overlay()
		{
			// Subscribed once, when the singleton is created; the handler then moves the
			// profile-state subscription to each newly active instance.
			RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
		}

		private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
		{
			if (e.OldInstance != null)
			{
				// Unhooking the old instance stops a profile ending on an inactive instance from
				// clearing the overlay.
				e.OldInstance.CurrentProfileStateChanged -= NewInstance_CurrentProfileStateChanged;
			}
			e.NewInstance.CurrentProfileStateChanged += NewInstance_CurrentProfileStateChanged;
		}

		private void NewInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
		{
			if (e.NewState == ProfileState.Stopped)
			{
				Clear();
			}
		}

		/// <summary>
		/// Zugriff auf das singuläre Objekt der Klasse Overlay
		/// </summary>
		public static Overlay Instance
		{
			get
			{
				lock (LockMe)
				{
					if (MyInstance == null)
					{
						MyInstance = new Overlay();
					}
				}
				// return unique instance
				return MyInstance;
			}
		}

		public double GetDistanceAtCurrentTime()
		{
			// With fewer than two records, or a profile time past the last record, the result is 0
			// and not a distance.
			if (CurrentOverlayRecords == null
				|| CurrentOverlayRecords.Count < 2)
			{
				return 0;
			}

			int timetoSearhFor = BasicControl.GetInstance.CurrentProfileTime;

			if (CurrentOverlayRecords.Last().Time < timetoSearhFor)
			{
				return 0;
			}

			int lower = 0;
			int higher = CurrentOverlayRecords.Count - 1;

			// Example with record times 0, 10, 20, 30 and profile time 15: probe index 1 (time 10)
			// is below, so lower becomes 2. Probe index 2 (time 20) is above, so higher rounds to
			// 3 and is decremented to 2. The loop ends and the distance of the time-20 record is
			// returned.
			while (lower != higher)
			{
				double time = CurrentOverlayRecords[lower + ((higher - lower) / 2)].Time;
				if (time == timetoSearhFor)
				{
					// found the element exact time
					return CurrentOverlayRecords[lower + ((higher - lower) / 2)].Distance.GetValue(DistanceValue.DistanceUnitEnum.m);
				}
				else if (lower >= higher)
				{
					// return first element in lower than current time
					return CurrentOverlayRecords[lower].Distance.GetValue(DistanceValue.DistanceUnitEnum.m);
				}
				else
				{
					if (time < timetoSearhFor)
					{
						int oldLower = lower;
						lower = (int)(lower + ((higher - lower) / 2.0 + 0.5));
						if (oldLower == lower)
							++lower;
					}
					else
					{
						int oldHigher = higher;
						higher = (int)(lower + ((higher - lower) / 2.0 + 0.5));
						// With a span of one, the rounded-up midpoint equals higher, so this
						// decrement narrows the range to one index and ends the loop.
						if (oldHigher == higher)
							--higher;
					}
				}
			}
			return CurrentOverlayRecords[lower].Distance.GetValue(DistanceValue.DistanceUnitEnum.m);
		}

		/// <summary>
		/// True with a single record, although both lookups need at least two.
		/// </summary>
		public bool IsLoaded()
		{
			return CurrentOverlayRecords != null
				   && CurrentOverlayRecords.Count > 0;
		}

		public double MaxAltitude_m
		{
			get
			{
				return MyMaxAltitude_m;
			}
		}

		public bool LoadOverlay(string file)
		{
			try
			{
				OverlayFile = file;


				MemoryStream ms1;

				List<CurrentWorkoutValuesType> wbalRecords;
				// Only data, its records and the maximum altitude are kept from this call.
				Workout_xml.LoadFromXML(file, out ms1, out ms1, out data, false, out MyMaxAltitude_m, out wbalRecords, true);
				CurrentOverlayRecords = data.records;
				OverlayChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception)
			{
				// Any exception from the load gives false, and OverlayChanged is not raised.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clear the overlay values
		/// </summary>
		internal void Clear()
		{
			if (IsLoaded())
			{
				// The list is emptied in place; MaxAltitude_m and OverlayFile keep their loaded
				// values.
				CurrentOverlayRecords.Clear();
				OverlayChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		internal WorkoutRecord GetRecordAtDistance(double distance_m)
		{
			if (CurrentOverlayRecords == null
				|| CurrentOverlayRecords.Count < 2)
			{
				return null;
			}

			// Null for fewer than two records or a distance past the last record. The search below
			// works like GetDistanceAtCurrentTime's, comparing Distance in metres.
			if (CurrentOverlayRecords.Last().Distance.GetValue(DistanceValue.DistanceUnitEnum.m) < distance_m)
			{
				return null;
			}

			int lower = 0;
			int higher = CurrentOverlayRecords.Count - 1;

			while (lower != higher)
			{
				double distance = CurrentOverlayRecords[lower + ((higher - lower) / 2)].Distance.GetValue(DistanceValue.DistanceUnitEnum.m);
				if (distance == distance_m)
				{
					// found the element exact time
					return CurrentOverlayRecords[lower + ((higher - lower) / 2)];
				}
				else if (lower >= higher)
				{
					// return first element in lower than current distance
					return CurrentOverlayRecords[lower];
				}
				else
				{
					if (distance < distance_m)
					{
						int oldLower = lower;
						lower = (int)(lower + ((higher - lower) / 2.0 + 0.5));
						if (oldLower == lower)
							++lower;
					}
					else
					{
						int oldHigher = higher;
						higher = (int)(lower + ((higher - lower) / 2.0 + 0.5));
						if (oldHigher == higher)
							--higher;
					}
				}
			}
			return CurrentOverlayRecords[lower];
		}
	}
}
