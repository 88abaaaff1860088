using FixMath.NET;

/// <summary>
/// A copy of a box's bounds that can be grown without moving the box.
/// </summary>
public class AABB
{
	public VecFixed3 min;
	public VecFixed3 max;

	public AABB(BoxBody box)
	{
		Fix64[] low = box.Min, high = box.Max;
		min = new VecFixed3(low[0], low[1], low[2]);
		max = new VecFixed3(high[0], high[1], high[2]);
	}
}
