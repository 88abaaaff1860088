using FixMath.NET;
using UnityEngine;

/// <summary>
/// A collision shape over the object's NTransform.
/// </summary>
public class Body : MonoBehaviour
{
	private NTransform cached;

	// Read many times a tick by the sweeps, so it is looked up once.
	protected NTransform nTransform
	{
		get { return cached ?? (cached = GetComponent<NTransform>()); }
	}

	public void MoveToOldPosition(VecFixed3 normal)
	{
		nTransform.MoveToOldPosition(normal);
	}
}
