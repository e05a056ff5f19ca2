/*
 * Collects rating points (exertion and pain) keyed by profile time in one shared instance, and
 * maps each point to a display brush. When a point is added locally, it replaces any point at the
 * same time and raises PointRemoved and PointAdded. On a remote MSR connection, AddPain and
 * AddBorgPoint forward the value instead of storing it. Reading Instance for the first time fills
 * the brush tables and hooks the active RMControl instance. When that instance's profile stops,
 * all points are cleared without raising events. CreateScalePointXML writes the stored points as
 * XML elements.
 */
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace MCU_VI.Logic.Recording
{
	/// <summary>
	/// The rating points (exertion and pain) recorded during a workout
	/// </summary>
	public class RatingScale
	{
		/// <summary>
		/// Guards only the lazy creation in Instance.
		/// </summary>
		private static object Lock = new object();

		/// <summary>
		/// The singleton instance
		/// </summary>
		private static RatingScale MyScale;

		/// <summary>
		/// Keyed by time, so there is one point per time across all scales; a pain point and a Borg
		/// point at the same time replace each other.
		/// </summary>
		public Dictionary<int, RatingValue> CurrentRatingPoints = new Dictionary<int, RatingValue>();

		/// <summary>
		/// Ten brushes for ModifiedBorg points 1 to 10; the list stays empty until Instance is
		/// first read.
		/// </summary>
		private static List<Brush> MyTenBrushes = new List<Brush>();

		/// <summary>
		/// Fifteen brushes for points 6 to 20; GetBrush also uses them for the pain scale.
		/// </summary>
		private static List<Brush> MyTwentyBrushes = new List<Brush>();

		private RatingScale()
		{
		}

		/// <summary>
		/// Get the color for a borg point
		/// </summary>
		/// <param name="scale">the used scale</param>
		/// <param name="point">the borg point</param>
		/// <returns>the color to use</returns>
		public static Brush GetBrush(Scale scale, int point)
		{
			// The index is the point minus the scale's lowest value: ModifiedBorg 10 gives index
			// 9, and Borg 13 gives index 7. Points outside 1–10 or 6–20 throw, as does any call
			// made before Instance has filled the lists.
			if (scale == Scale.ModifiedBorg)
			{
				return MyTenBrushes[point - 1];
			}
			else
			{
				return MyTwentyBrushes[point - 6];
			}
		}

		/// <summary>
		/// Thread-sichere Methode zum lazy-erstellen der Instance
		/// </summary>
		public static RatingScale Instance
		{
			get
			{
				lock (Lock)
				{
					if (MyScale == null)
					{
						MyScale = new RatingScale();
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x59, 0x95, 0xFF)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x42, 0xDF, 0xDE)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x42, 0xDF, 0xDE)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF6, 0xC6, 0x47)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF6, 0xC6, 0x47)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF3, 0x83, 0x32)));
						MyTenBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));

						// One entry per value from 6 to 20; values 15 through 20 share the last
						// color.
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x59, 0x95, 0xFF)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x42, 0xDF, 0xDE)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x42, 0xDF, 0xDE)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xE4, 0x3F)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF6, 0xC6, 0x47)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF6, 0xC6, 0x47)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xF3, 0x83, 0x32)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));
						MyTwentyBrushes.Add(new SolidColorBrush(Color.FromArgb(0xCC, 0xED, 0x41, 0x22)));

						// Done only on first creation, so the handler is attached once.
						RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;

						// Calling the handler directly, with RMControl.GetInstance as the new
						// instance, hooks the already active instance without waiting for a change
						// event.
						RMControl_ActiveInstanceChanged(null, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
					}
					return MyScale;
				}
			}
		}

		private static void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
		{
			if (e.OldInstance != null)
			{
				// Moving the subscription means only the active instance's profile stop clears the
				// points.
				e.OldInstance.CurrentProfileStateChanged -= OldInstance_CurrentProfileStateChanged;
			}
			e.NewInstance.CurrentProfileStateChanged += OldInstance_CurrentProfileStateChanged;
		}

		/// <summary>
		/// Uses MyScale directly, so Instance must have been read first; no events are raised.
		/// </summary>
		public static void ClearPoints()
		{
			MyScale.ClearAllPoints();
		}

		private static void OldInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
		{
			if (e.NewState == ProfileState.Stopped)
			{
				MyScale.ClearAllPoints();
			}
		}

		public event EventHandler<EventAgsRating> PointAdded;

		public event EventHandler<EventAgsRating> PointRemoved;

		public event EventHandler<EventArgs> ScaleChanged;

		public enum Scale
		{
			ModifiedBorg,
			Borg,
			RatingScalePain
		}

		public Scale CurrentScale
		{
			get
			{
				return MyCurrentScale;
			}
			// ScaleChanged fires on every set, even when the value is unchanged; stored points
			// keep their own scale.
			set
			{
				MyCurrentScale = value;
				ScaleChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private Scale MyCurrentScale = Scale.Borg;

		/// <summary>
		/// Add a pain point
		/// </summary>
		/// <param name="time">the time</param>
		/// <param name="point">the borg point</param>
		public void AddPain(int time, int point)
		{
			RatingValue val = new RatingValue(Scale.RatingScalePain, time, point);

			// remote connection: forward the value
			if (MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
			{
				((Control.MSR.Remote.MSRRemote)MSRInterface.GetInstance).AddRatingScaleVale(val);
				// On a remote connection the value is only forwarded; nothing is stored or raised
				// locally.
				return;
			}

			// A replacement raises PointRemoved carrying the new value, not the removed one, and
			// then PointAdded.
			if (CurrentRatingPoints.ContainsKey(time))
			{
				CurrentRatingPoints.Remove(time);
				PointRemoved?.Invoke(this, new EventAgsRating(val));
			}

			CurrentRatingPoints.Add(time, val);
			PointAdded?.Invoke(this, new EventAgsRating(val));
		}

		public void AddPC6Point(RatingValue v, bool ignoreIfAlreadyAdded = false)
		{
			// With ignoreIfAlreadyAdded set, an existing point at that time is kept. Without it,
			// Dictionary.Add throws on a duplicate time instead of replacing the point. Unlike
			// AddPain and AddBorgPoint, nothing is forwarded to a remote connection.
			if (CurrentRatingPoints.ContainsKey(v.Time)
				& ignoreIfAlreadyAdded)
			{
				return;
			}

			if (v.Scale == Scale.RatingScalePain)
			{
				CurrentRatingPoints.Add(v.Time, v);
			}
			else
			{
				CurrentRatingPoints.Add(v.Time, v);
			}

			PointAdded?.Invoke(this, new EventAgsRating(v));
		}

		/// <summary>
		/// Add a Borg point
		/// </summary>
		/// <param name="scale">the used scale</param>
		/// <param name="time">the time</param>
		/// <param name="point">the borg point</param>
		public void AddBorgPoint(Scale scale, int time, int point)
		{
			RatingValue val = new RatingValue(scale, time, point);

			// remote connection: forward the value
			if (MSRInterface.GetInstance is Control.MSR.Remote.MSRRemote)
			{
				((Control.MSR.Remote.MSRRemote)MSRInterface.GetInstance).AddRatingScaleVale(val);
				return;
			}
			
			// Same replace-then-add sequence as AddPain, so a Borg point overwrites a pain point
			// at the same time.
			if (CurrentRatingPoints.ContainsKey(time))
			{
				CurrentRatingPoints.Remove(time);
				PointRemoved?.Invoke(this, new EventAgsRating(val));
			}
			
			CurrentRatingPoints.Add(time, val);
			PointAdded?.Invoke(this, new EventAgsRating(val));
		}

		public RatingValue GetPainOrBorg(int time)
		{
			// Returns a point only for an exact time match, and null when the dictionary is empty
			// or has nothing at that time.
			if (CurrentRatingPoints.Count == 0
				&& CurrentRatingPoints.Count == 0)
			{
				return null;
			}

			if (CurrentRatingPoints.ContainsKey(time))
			{
				return CurrentRatingPoints[time];
			}
			return null;
		}

		public void ClearAllPoints()
		{
			// Raises no event, so listeners are not told the points are gone.
			CurrentRatingPoints.Clear();
		}

		internal void CreateScalePointXML(XmlWriter wr)
		{
			// Writes one RatingValue element per point in dictionary enumeration order. The scale
			// is written as the enum's integer (ModifiedBorg 0, Borg 1, RatingScalePain 2), the
			// time as an attribute and the point as element text.
			foreach (RatingValue val in CurrentRatingPoints.Values)
			{
				wr.WriteStartElement("RatingValue");
				wr.WriteAttributeString("scale", ((int)val.Scale).ToString());
				wr.WriteAttributeString("time", val.Time.ToString());
				wr.WriteValue(val.Point);
				wr.WriteEndElement();
			}
		}

		/// <summary>
		/// NewBorgValue holds the RatingValue for both PointAdded and PointRemoved, pain points
		/// included.
		/// </summary>
		public class EventAgsRating : EventArgs
		{
			public EventAgsRating(RatingValue val)
			{
				NewBorgValue = val;
			}

			public RatingValue NewBorgValue;
		}
	}
}
