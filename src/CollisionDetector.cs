using FixMath.NET;
using UnityEngine;

/// <summary>
/// Sweeps every sphere against every box after the objects have stepped, resolves each hit and
/// tells the sphere's object which box it hit.
/// </summary>
public class CollisionDetector : MonoBehaviour
{
	private SphereBody[] spheres;
	private BoxBody[] boxes;
	private DetectingMovingSphereAndAABB detector;

	/// <summary>
	/// Runs while every body is still active, so inactive ones are gathered too.
	/// </summary>
	protected void Start()
	{
		spheres = (SphereBody[])FindObjectsOfType(typeof(SphereBody));
		boxes = (BoxBody[])FindObjectsOfType(typeof(BoxBody));
		detector = gameObject.AddComponent<DetectingMovingSphereAndAABB>();
	}

	public void StepUpdate()
	{
		foreach (SphereBody sphere in spheres)
		{
			foreach (BoxBody box in boxes)
			{
				if (!sphere.gameObject.activeInHierarchy || !box.gameObject.activeInHierarchy)
				{
					continue;
				}
				Fix64 t = Fix64.Zero;
				CollisionData hit = detector.IntersectMovingSphereAABB(sphere, box, ref t);
				if (hit._isCollided)
				{
					NDynamics.ResolveCollision(sphere, box, hit.normalVector);
					sphere.gameObject.SendMessage("OnCollision", box.gameObject);
				}
			}
		}
	}
}
