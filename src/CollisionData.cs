/*
 * Result of one sphere-box sweep: hit flag, contact point, normal, time.
 */
using FixMath.NET;

public class CollisionData
{
	public bool _isCollided;
	public VecFixed3 pointOfColllision;
	public VecFixed3 normalVector;
	public Fix64 timeOfCollision;
}
