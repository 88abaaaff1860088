/*
 * Sorts a sphere against a plane given by a normal and a point, using the center's signed distance
 * along the normal (a true distance only if the normal is unit). Inside means behind the plane by
 * more than the radius, outside means ahead by more, and intersects means |distance| ≤ radius.
 */
using FixMath.NET;
using UnityEngine;

public class DetectingSphereAndPlane : MonoBehaviour
{

	static Fix64 plane_distance(VecFixed3 plane_normal, VecFixed3 planePoint, VecFixed3 point)
	{
		return plane_normal.dotProductValue(point - planePoint);
	}

	bool sphere_inside_plane(VecFixed3 sphereCenter, Fix64 sphereRad, VecFixed3 planeNormal, VecFixed3 planePoint)
	{
		return (-plane_distance(planeNormal, planePoint, sphereCenter)).CompareTo(sphereRad) > 0;
	}

	static bool sphere_outside_plane(VecFixed3 sphereCenter, Fix64 sphereRad, VecFixed3 plane_normal, VecFixed3 planePoint)
	{
		return plane_distance(plane_normal, planePoint, sphereCenter).CompareTo(sphereRad) > 0;
	}

	static bool sphere_intersects_plane(VecFixed3 sphereCenter, Fix64 sphereRad, VecFixed3 planeNormal, VecFixed3 planePoint)
	{
		return Fix64.Abs(plane_distance(planeNormal, planePoint, sphereCenter)).CompareTo(sphereRad) <= 0;
	}
}
