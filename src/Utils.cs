using UnityEngine;

namespace ex2D
{
	public static class Utils
	{
		//---------------------------------------------------------------
		/// <summary>
		/// True when angle lies on the arc that runs from 'from' counter-clockwise to 'to', all
		/// taken modulo 360.
		/// </summary>
		public static bool		IsWithinAngle(float angle, float from, float to)
		{
			return Mathf.Repeat(angle - from, 360.0f) <= Mathf.Repeat(to - from, 360.0f);
		}

		//---------------------------------------------------------------
		public static Vector3	WithZ(this Vector2 v, float z)
		{
			return new Vector3(v.x, v.y, z);
		}
	}
}
