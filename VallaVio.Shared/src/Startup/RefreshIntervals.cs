using System.Security;
using System.Security.Cryptography;

namespace Startup
{
	public static class RefreshIntervals
	{
		/// <summary>
		/// This array is parallel to NapDescriptions. Both must keep the same length and order.
		/// </summary>
		static readonly int[] NapTimes =
			{
				250,
				500,
				1000,
				2000,
				4000,
				10000,
				30000
			};

		static readonly string[] NapDescriptions =
			{
				"4 times per second",
				"twice per second",
				"once per second",
				"once per 2 seconds",
				"once per 4 seconds",
				"once per 10 seconds",
				"once per 30 seconds"
			};

		/// <summary>
		/// Returns list descriptions
		/// </summary>
		public static string[] Labels
		{
			// This returns the shared array itself.
			get { return NapDescriptions; }
		}

		/// <summary>
		/// Finds object in list descriptions, and returns likewised time
		/// </summary>
		public static int GetIntervalForLabel(object description)
		{
			// Labels are compared by reference, so only instances taken from Labels match. An
			// equal string built elsewhere yields 0, as does anything not found.
			for (int i = 0; i < NapDescriptions.Length; i++)
				if (ReferenceEquals(NapDescriptions[i], description))
					return NapTimes[i];
			return 0;
		}

		/// <summary>
		/// Finds time in list, and returns its index
		/// </summary>
		public static int IndexOfInterval(int time)
		{
			// This picks the largest interval not above time. For example, 3000 gives index 3
			// (2000 ms). Anything below 500, including negative values, gives index 0.
			for (int i = NapTimes.Length - 1; i > 0; i--)
				if (time >= NapTimes[i])
					return i;
			return 0;
		}

		/// <summary>
		/// Returns list description at specified index
		/// </summary>
		public static string GetLabel(int index)
		{
			// The index must be between 0 and Count - 1, or the array access throws.
			return NapDescriptions[index];
		}

		/// <summary>
		/// Returns time description at specified index
		/// </summary>
		public static int GetInterval(int index)
		{
			return NapTimes[index];
		}

		/// <summary>
		/// Returns count of time descriptions
		/// </summary>
		public static int Count
		{
			get { return NapTimes.Length; }
		}
	}
}
