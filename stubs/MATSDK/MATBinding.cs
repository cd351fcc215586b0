// Stand-in for the MAT ad-tracking SDK: keeps what it is given and sends nothing.
using System.Collections.Generic;

namespace MATSDK
{
	public static class MATBinding
	{
		static string s_AdvertiserId;
		static string s_ConversionKey;
		static int s_SessionCount;
		static readonly List<MATEvent> s_Events = new List<MATEvent>();

		public static void Init(string advertiserId, string conversionKey)
		{
			s_AdvertiserId = advertiserId;
			s_ConversionKey = conversionKey;
		}

		public static void MeasureSession()
		{
			s_SessionCount++;
		}

		public static void MeasureEvent(MATEvent tuneEvent)
		{
			s_Events.Add(tuneEvent);
		}
	}
}
