using FixMath.NET;

/// <summary>
/// A sphere whose diameter is the object's x scale.
/// </summary>
public class SphereBody : Body
{
	public VecFixed3 getPosition()
	{
		return nTransform.getPosition();
	}

	public VecFixed3 getOldPosition()
	{
		return nTransform.getOldPosition();
	}

	public Fix64 getRad()
	{
		return nTransform.getLocalScale().x * Fix64.Half;
	}
}
