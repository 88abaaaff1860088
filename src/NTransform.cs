using FixMath.NET;
using UnityEngine;


 public class NTransform : MonoBehaviour
    {

    public int x;
    public int y;
    public int z;
    public int rotationX;
    int scaleX = 100;
    int scaleY = 100;
    int scaleZ = 100;

    int rotationZ;
    #region 变量定义
    VecFixed3 position;
        VecFixed3 rotation;
    VecFixed3 localScale;
    // position of object one frame before the current frame
    VecFixed3 oldPosition;
    public static readonly Fix64 PRECISION = (Fix64)100;
    public  readonly static Fix64 Factor = (Fix64)100;
    #endregion
    protected void Start()
    {
        this.reset();
    }
    #region MyRegion
    /// <summary>
    /// Resets this instance to it's initial state.
    /// </summary>
    public void reset()
        {//from object

        Transform t = this.GetComponent<Transform>();

        // Multiplying by Factor and dividing by PRECISION (both 100) cancels out, so the position
        // is the float value cast straight to Fix64.
        Fix64[] args = { (Fix64)t.position.x * Factor, (Fix64)t.position.y * Factor, (Fix64)t.position.z * Factor };
        this.position = new VecFixed3(args[0] / PRECISION, args[1] / PRECISION, args[2] / PRECISION);
        // oldPosition starts equal to position so the first sweep sees no motion; MoveTo below
        // then sets oldPosition to that same value again.
        this.oldPosition = position.Clone();
        Vector3 eulers = t.eulerAngles;
        Fix64[] eulerArgs = { (Fix64)eulers.x, (Fix64)eulers.y, (Fix64)eulers.z };
        this.rotation = new VecFixed3(eulerArgs[0], eulerArgs[1], eulerArgs[2]);

        Fix64[] scalars = { (Fix64)t.localScale.x * Factor, (Fix64)t.localScale.y * Factor, (Fix64)t.localScale.z * Factor };
        this.localScale = new VecFixed3(scalars[0] / PRECISION, scalars[1] / PRECISION, scalars[2] / PRECISION);

        this.MoveTo(this.position);
        this.RotateTo(this.rotation);
        this.ScaleTo(this.localScale);//以上6项把obj上的配置读到NTransform脚本
    }

    /// <summary>
    /// Moves the object to a different position
    /// </summary>
    /// <param name="position"></param>
    /// 
    public void MoveTo(VecFixed3 position)
    {
        this.MoveTo(position, true);
    }

    /// <summary>
    /// Passing false keeps the previous oldPosition, so a collision rollback does not turn the
    /// corrected position into the start of the next sweep.
    /// </summary>
    public void MoveTo(VecFixed3 position, bool oldPositionOverride)
    {
        if (oldPositionOverride)
            this.oldPosition = this.position;

        this.position = position.Clone();

        //Change our Unity's transform (view Position)
        // position是工程领域的position
        gameObject.transform.position = position.ToVector3();
    }

    /// <summary>
    /// Rotates the object to a different orientation
    /// </summary>
    /// <param name="rotation"></param>
    public void RotateTo(VecFixed3 rotation)
    {
        this.rotation = rotation.Clone();
        //Change our Unity's transform (view Position)
        gameObject.transform.rotation = Quaternion.Euler(this.rotation.ToVector3());
    }

    /// <summary>
    /// Moves the object by a certain distance
    /// </summary>
    /// <param name="distance"></param>
    public void MoveBy(VecFixed3 distance)
    {
        VecFixed3 pos = this.position + distance;
        this.MoveTo(pos);
    }

    public void RotateBy(VecFixed3 rotation)
    {
        VecFixed3 rotate = this.rotation + rotation;
        this.RotateTo(rotate);
    }

    /// <summary>
    /// Scales the object to a different size
    /// </summary>
    /// <param name="scale"></param>
    public void ScaleTo(VecFixed3 scale)
    {
        localScale = new VecFixed3(scale.x, scale.y, scale.z);
        gameObject.transform.localScale = localScale.ToVector3();
    }


    public void ScaleBy(VecFixed3 scaleFactor)
    {
        // Dot is multiplied component by component here, since its result is stored as a vector
        // scale.
        VecFixed3 newScale = localScale.Dot(scaleFactor);
        this.ScaleTo(newScale);
    }

    /// <summary>
    /// Fast way to calculate the position value
    /// </summary>
    /// <returns></returns>
    public VecFixed3 getPosition()
    {
        return this.position.Clone();
    }

    /// <summary>
    ///等效于获取对象旋转
    /// </summary>
    /// <returns></returns>
    public VecFixed3 getRotation()
    {
        return this.rotation.Clone();
    }

    /// <summary>
    ///等效于获取对象局部缩放
    /// </summary>
    /// <returns></returns>
    public VecFixed3 getLocalScale()
    {
        return localScale.Clone();
    }

    /// <summary>
    /// Once a collision has been detected, we must resolve the collision
    /// to prevent both objects from penetrating into each other.
    /// 法线在某个轴上的分量为1时，该轴恢复旧位置，其余轴保持当前位置
    /// </summary>
    /// <param name="normal"></param>
    public void MoveToOldPosition(VecFixed3 normal)
    {
        // Each axis with a normal component of 1 goes back to oldPosition and each axis with 0
        // keeps its current value; for example, normal (0,1,0) resets only y, and components
        // between 0 and 1 blend the two positions.
        VecFixed3 rollbackAxes = normal.Abs();
        this.MoveTo(this.oldPosition.Dot(rollbackAxes) + this.position.Dot(VecFixed3.one - rollbackAxes), false);
    }

    /// <summary>
    /// 增量的一种基础类型：即上一帧的坐标向量
    /// </summary>
    /// <returns></returns>
    public VecFixed3 getOldPosition()
    {
        return this.oldPosition.Clone();
    }
#endregion
}
