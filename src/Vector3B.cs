using UnityEngine;

//vector helpers on the horizontal (x, z) plane; yaw angles in degrees, 0 = +z, 90 = +x (Unity's euler y)
public static class Vector3B
{
	public static Quaternion EulerYQuaternion( float yawDeg )
	{
		return Quaternion.Euler(0f, yawDeg, 0f);
	}

	public static Vector3 EulerYVector( float yawDeg )
	{
		float rad = yawDeg * Mathf.Deg2Rad;
		return new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
	}

	//yaw of the direction from -> to
	public static float EulerY( Vector3 from, Vector3 to )
	{
		return Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
	}

	//as EulerY, but fallbackYaw when the two points are closer than minDist
	public static float EulerY( Vector3 from, Vector3 to, float fallbackYaw, float minDist )
	{
		if( HSqrDistance(from, to) < minDist * minDist )
			return fallbackYaw;
		return EulerY(from, to);
	}

	public static float HDistance( Vector3 a, Vector3 b )
	{
		return Mathf.Sqrt(HSqrDistance(a, b));
	}

	public static float HSqrDistance( Vector3 a, Vector3 b )
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	public static float HMagnitude( Vector3 v )
	{
		return Mathf.Sqrt(v.x * v.x + v.z * v.z);
	}

	public static float HSqrMagnitude( Vector3 v )
	{
		return v.x * v.x + v.z * v.z;
	}

	//v flattened to y = 0 and of length 1 (zero if v has no horizontal part)
	public static Vector3 HNormalized( Vector3 v )
	{
		float mag = HMagnitude(v);
		if( mag <= 0f )
			return Vector3.zero;
		return new Vector3(v.x / mag, 0f, v.z / mag);
	}

	public static float HDotProduct( Vector3 a, Vector3 b )
	{
		return a.x * b.x + a.z * b.z;
	}

	//y part of Vector3.Cross(a, b): > 0 when b turns clockwise (seen from above) from a
	public static float HCrossProduct( Vector3 a, Vector3 b )
	{
		return a.z * b.x - a.x * b.z;
	}

	public static Vector3 Abs( Vector3 v )
	{
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}
}
