using FixMath.NET;
using UnityEngine;

public class NDynamics : LockStepObject
{

    VecFixed3 velocity;//速度矢量
    private NTransform nTransform;

    public void Awake()
    {
        this.Reset();
    }

    /// <summary>
	/// Resets the object to it's initial state
	/// </summary>
	private void Reset()
    {

        this.nTransform = this.GetComponent<NTransform>();
        this.velocity = new VecFixed3();
    }
    #region Override Methods
    /// <summary>
    /// Steps the object with the calculated values
    /// </summary>
    public override void StepUpdate()
    {
        // velocity is a displacement per step and is not scaled by a time step; MoveBy also
        // records the old position used by the sweep tests.
        nTransform.MoveBy(velocity);
    }

    /// <summary>
    /// Each body rolls back only the axes where the normal has a component.
    /// </summary>
    public static void ResolveCollision(Body obj1, Body obj2, VecFixed3 normal)
    {
        obj1.MoveToOldPosition(normal);
        obj2.MoveToOldPosition(normal);
    }

    /// <summary>
    /// Gets the object's velocity
    /// </summary>
    /// <returns></returns>
    public VecFixed3 GetVelocity()
    {
        // A copy is returned so callers cannot change the stored velocity.
        return this.velocity.Clone();
    }
    public void SetVelocity(VecFixed3 velocity)
    {
        this.velocity = velocity.Clone();
    }

    public void AddVelocity(VecFixed3 velocity)
    {
        this.velocity = this.velocity + velocity;
    }
    #endregion
}
