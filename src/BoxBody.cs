using FixMath.NET;

/// <summary>
/// An axis-aligned box centred on the object's position and as large as its scale.
/// </summary>
public class BoxBody : Body
{
	public Fix64[] Min
	{
		get { return Corner(-Fix64.Half); }
	}

	public Fix64[] Max
	{
		get { return Corner(Fix64.Half); }
	}

	private Fix64[] Corner(Fix64 side)
	{
		VecFixed3 p = nTransform.getPosition();
		VecFixed3 s = nTransform.getLocalScale();
		return new Fix64[] { p.x + s.x * side, p.y + s.y * side, p.z + s.z * side };
	}
}
