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
		min = new VecFixed3(box.Min[0], box.Min[1], box.Min[2]);
		max = new VecFixed3(box.Max[0], box.Max[1], box.Max[2]);
	}
}
