/*
 * A segment that keeps the given end vectors themselves, not copies.
 */
using FixMath.NET;

public class LineBody
{
	public VecFixed3 start;
	public VecFixed3 end;

	public LineBody(VecFixed3 start, VecFixed3 end)
	{
		this.start = start;
		this.end = end;
	}
}
