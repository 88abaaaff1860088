using UnityEngine;

/// <summary>
/// An object that LockStepReactor steps once per synced tick.
/// </summary>
public abstract class LockStepObject : MonoBehaviour
{
	public abstract void StepUpdate();
}
