using FixMath.NET;
using UnityEngine;

/// <summary>
/// A collision shape over the object's NTransform.
/// </summary>
public class Body : MonoBehaviour
{
	protected NTransform nTransform
	{
		get { return GetComponent<NTransform>(); }
	}

	public void MoveToOldPosition(VecFixed3 normal)
	{
		nTransform.MoveToOldPosition(normal);
	}
}
