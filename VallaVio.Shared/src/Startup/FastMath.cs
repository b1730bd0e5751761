using System.Runtime.InteropServices;

namespace Startup
{
	public static class FastMath
	{
		/// <summary>
		/// Both fields share the same four bytes, so writing Value and reading Bits yields the
		/// float's raw bit pattern.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		struct FloatBits
		{
			[FieldOffset(0)] public float Value;
			[FieldOffset(0)] public int Bits;
		}

		public static float FastLog2(float x)
		{
			FloatBits u;
			// This is needed for definite assignment, because writing Value alone does not let
			// Bits be read.
			u.Bits = 0;
			u.Value = x;
			float tmp = u.Bits;
			tmp *= 1.1920929e-07f;
			return tmp - 126.942696f;
		}

		public static float FastExp2(float x)
		{
			FloatBits u;
			// The inverse of FastLog2: x + 126.94 scaled by 2^23 becomes the float's bit pattern.
			u.Value = 0;
			u.Bits = (int)((x + 126.942696f) * 8388608f);
			return u.Value;
		}
	}
}
