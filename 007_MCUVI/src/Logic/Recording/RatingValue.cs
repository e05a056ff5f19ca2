using MCU_VI.Logic.Control;
using System.Windows;

namespace MCU_VI.Logic.Recording
{
	public class RatingValue
	{
		/// <summary>
		/// The scale: 6-20 or 1-10
		/// </summary>
		private RatingScale.Scale MyScale;

		public RatingScale.Scale Scale
		{
			get
			{
				return MyScale;
			}
			set
			{
				MyScale = value;
			}
		}

		/// <summary>
		/// The borg point: 6-20
		/// </summary>
		public int Point;

		/// <summary>
		/// The time
		/// </summary>
		public int Time = -1;

		/// <summary>
		/// Time stays -1 here. RatingScale keys points by Time, so such values all share one key.
		/// </summary>
		public RatingValue(RatingScale.Scale scale, int point)
		{
			Scale = scale;
			Point = point;
		}

		public RatingValue(RatingScale.Scale scale, int time, int point)
		{
			Scale = scale;
			Point = point;
			Time = time;
		}
	}
}
