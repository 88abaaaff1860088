/*
 * Finds when a sphere moving over one frame first touches an axis-aligned box, in fixed-point
 * math. IntersectMovingSphereAABB treats the sphere center's path from old to new position as a
 * segment and clips it against the box grown by the radius, one axis slab at a time through
 * SegmentAABBoxIntersect and RaySlabIntersect. It then sorts the entry point by which box faces it
 * lies beyond. A face region is answered directly, while edge and corner regions go to
 * IntersectSegmentCapsule, which combines segment-versus-sphere and segment-versus-cylinder tests.
 * Times are fractions of the frame move from 0 to 1 and are returned through ref t, with compare
 * applying the EPS tolerance throughout.
 */
using FixMath.NET;
using UnityEngine;

public class DetectingMovingSphereAndAABB : MonoBehaviour
{
    private static Fix64 fixedTimeStep = (Fix64)0.02;
    /// <summary>
    /// Tolerance for compare: differences below it count as equal, and squared lengths or
    /// determinants below it count as zero.
    /// </summary>
    private static Fix64 EPS = (Fix64)0.00000001;

    /// <summary>
    /// Returns 0 when x and y differ by less than EPS, otherwise the sign of x - y; for example
    /// compare(1, 1 + 1e-9) is 0.
    /// </summary>
    private int compare(Fix64 x, Fix64 y)
    {
        if (Fix64.Abs(x - y) < EPS)
        {
            return 0;
        }
        if (x > y) return 1;
        else return -1;
    }

    /// <summary>
    /// 动态测试移动的球体和AABB相交，球心据b的表面距离小于半径
    /// </summary>
    public CollisionData IntersectMovingSphereAABB(SphereBody s, BoxBody b, ref Fix64 t)//移动球, b是aabb体积
    {
        VecFixed3 p = s.getOldPosition(); //球从当前帧到下一帧的移动过程 可计算速度矢量
        // d is the whole frame displacement, so every t below is a fraction of it: t = 0.5 means
        // halfway between the old and new center.
        VecFixed3 d = s.getPosition() - s.getOldPosition();
        Fix64 r = s.getRad();
        AABB e = new AABB(b);
        #region 构建等价的aabb
        // Growing each side by r turns "sphere touches box" into "center lies inside grown box";
        // its square corners overreach the true rounded shape, which the region checks below
        // correct.
        e.min.x -= r;
        e.min.y -= r;
        e.min.z -= r;
        e.max.x += r;
        e.max.y += r;
        e.max.z += r;
        #endregion
        VecFixed3 q = new VecFixed3();
        LineBody seg = new LineBody(p, p + d);//球心运动轨迹，是一个线段
        CollisionData res = new CollisionData();
        // When the path misses the grown box, the fresh res is returned with no collision and t is
        // left as the caller passed it.
        if (!SegmentAABBoxIntersect(ref e, ref seg, ref t))
        {
            return res;
        }//一次粗略的先延展aabb再检测的方法，错误结果是没有穿透aabb已经被过滤掉
        #region 求相交点相对b的位置
        // q is the center at the moment it enters the grown box.
        q = p + d * t;
        int u = 0;//用于hash之后的计算
        int v = 0;
        // Bits of u mark axes where q is below b's min and bits of v axes where it is above b's
        // max (1 = x, 2 = y, 4 = z); one axis can't set both, so u + v equals u | v.
        if (compare(q.x, b.Min[0]) < 0) u |= 1;//001
        if (compare(q.x, b.Max[0]) > 0) v |= 1;
        if (compare(q.y, b.Min[1]) < 0) u |= 2;//010
        if (compare(q.y, b.Max[1]) > 0) v |= 2;
        if (compare(q.z, b.Min[2]) < 0) u |= 4;//100
        if (compare(q.z, b.Max[2]) > 0) v |= 4;
        #endregion
        // Example: q.x < min.x and q.y > max.y give u = 1, v = 2, w = 3, an edge region.
        int w = u + v;
        LineBody c = new LineBody(p, p + d);
        #region 分类讨论
        // Corner region: Corner(b, v) is the box corner nearest q (max on axes in v, min on the
        // rest), and v ^ 1, v ^ 2, v ^ 4 give the far ends of its three edges, each tested as a
        // capsule of radius r.
        if (w == 7)//表示xyz均超出aabb
        {
            Fix64 _t2 = Fix64.MaxValue;
            CollisionData res1 = IntersectSegmentCapsule(c, Corner(b, v), Corner(b, v ^ 1), r, ref t);
            if (res1._isCollided)//检测移动线和胶囊体
            {
                // t is overwritten by every capsule call, so the earliest hit is tracked in _t2
                // and written back afterwards; only an earlier hit takes the contact point.
                _t2 = VecFixed3.min(t, _t2);
                res.pointOfColllision = res1.pointOfColllision;
            }
            CollisionData res2 = IntersectSegmentCapsule(c, Corner(b, v), Corner(b, v ^ 2), r, ref t);
            if (res2._isCollided && t < _t2)
            {
                _t2 = VecFixed3.min(t, _t2);
                res.pointOfColllision = res2.pointOfColllision;
            }
            CollisionData res3 = IntersectSegmentCapsule(c, Corner(b, v), Corner(b, v ^ 4), r, ref t);
            if (res3._isCollided && t < _t2)
            {
                _t2 = VecFixed3.min(t, _t2);
                res.pointOfColllision = res3.pointOfColllision;
            }
            // No edge capsule was hit, so the grown box's corner caught a path that misses the
            // rounded shape; t is left unchanged.
            if (_t2 == Fix64.MaxValue) return res;

            t = _t2;
            res._isCollided = true;
            // The normal sums the normals of every capsule that reported a hit, not only the
            // earliest one.
            res.normalVector = (res1._isCollided ? res1.normalVector : VecFixed3.zero) + (res2._isCollided ? res2.normalVector : VecFixed3.zero) + (res3._isCollided ? res3.normalVector : VecFixed3.zero);
            res.normalVector = res.normalVector.Normalized();
            res.timeOfCollision = t;
            return res;
        }
        // w & (w - 1) is 0 for w = 1, 2 or 4, but also for w = 0 (q within b on all axes); then u
        // and v are 0 and the normal ends up forward.
        if ((w & (w - 1)) == 0)//只有一个轴超出aabb，即w是1、2、4之一
        {
            res._isCollided = true;
            // u == 0 means the single axis is in v, so q is past the max side and the normal
            // points along the positive axis.
            if (u == 0)
            {
                if ((v & 1) > 0)
                {
                    res.normalVector = VecFixed3.right;
                }
                else if ((v & 2) > 0)
                {
                    res.normalVector = VecFixed3.up;
                }
                else
                {
                    res.normalVector = VecFixed3.forward;
                }
            }
            else
            {
                if ((u & 1) > 0)
                {
                    res.normalVector = VecFixed3.left;
                }
                else if ((u & 2) > 0)
                {
                    res.normalVector = VecFixed3.down;
                }
                else
                {
                    res.normalVector = VecFixed3.back;
                }
            }
            // On a face region the grown-box entry is exactly when the sphere touches that face,
            // so the slab time t is kept.
            res.pointOfColllision = p + d * t;
            res.timeOfCollision = t;
            return res;
        }
        // Two axes outside (w = 3, 5 or 6) is an edge region; for u = 1, v = 2, u ^ 7 = 6 gives
        // (min.x, max.y, max.z) and v gives (min.x, max.y, min.z), the edge along z. A miss leaves
        // t at the slab entry value.
        return IntersectSegmentCapsule(c, Corner(b, u ^ 7), Corner(b, v), r, ref t);
        #endregion
    }
    /// <summary>
    /// Tests the moving center seg against a capsule around axis a-b: a closest-distance check
    /// first, then the earliest of the two end spheres and the cylinder body. t is written only on
    /// a hit.
    /// </summary>
    public CollisionData IntersectSegmentCapsule(LineBody seg, VecFixed3 a, VecFixed3 b, Fix64 r, ref Fix64 t)
    {
        Fix64 _s = Fix64.One, _t = Fix64.One;
        VecFixed3 c1 = new VecFixed3(), c2 = new VecFixed3();
        Fix64 res = ClosestPtSegmentSegment(seg.start, seg.end, a, b, ref _s, ref _t, ref c1, ref c2);

        CollisionData cd = new CollisionData();
        // A hit needs the squared distance to be under r * r by at least EPS.
        if (compare(res, r * r) < 0)
        {
            cd._isCollided = true;
            cd.pointOfColllision = c1;

            Fix64[] ts = new Fix64[3];
            VecFixed3[] qs = { VecFixed3.zero, VecFixed3.zero, VecFixed3.zero };
            // Each test returns 1 on a hit and fills its ts entry (a fraction along seg) and qs
            // entry (the center position at contact).
            int n0 = IntersectSegSphere(seg.start, seg.end, a, r, ref ts[0], ref qs[0]);
            int n1 = IntersectSegSphere(seg.start, seg.end, b, r, ref ts[1], ref qs[1]);
            int n2 = IntersectSegmentCylinder(seg.start, seg.end, a, b, r, ref ts[2], ref qs[2]);
            int n3 = 0;
            n3 |= n0 > 0 ? 1 : 0;
            n3 |= n1 > 0 ? 2 : 0;
            n3 |= n2 > 0 ? 4 : 0;

            int i = -1;
            Fix64 _tmin = Fix64.MaxValue;
            // Keeps the earliest time among parts that hit; on ties the lower index wins because
            // the comparison is strict.
            for (int j = 0; j < 3; j++)
            {
                if ((n3 & (1 << j)) > 0
                    && ts[j] < _tmin)
                {
                    _tmin = ts[j];
                    i = j;
                } 
            }

            // If no part reports a hit, i stays -1 and the cylinder branch uses qs[2] as it was
            // first set, the zero vector.
            if (i == 0)
            {
                // The normal points from the end-cap center toward the sphere center at contact.
                cd.normalVector = (qs[0] - a).Normalized();
                cd.pointOfColllision = qs[0];
                cd.timeOfCollision = ts[0];
            }
            else if (i == 1)
            {
                cd.normalVector = (qs[1] - b).Normalized();
                cd.pointOfColllision = qs[1];
                cd.timeOfCollision = ts[1];
            }
            else
            {
                // Projects qs[2] onto the axis to find the nearest axis point; for a = (0,0,10), b
                // = 0 and qs[2] = (3,0,4), mag = 4, center = (0,0,4) and the normal is (1,0,0).
                Fix64 mag = (qs[2] - b).dotProductValue((a - b).Normalized());
                VecFixed3 center = b + (a - b).Normalized() * mag;
                cd.normalVector = (qs[2] - center).Normalized();
                cd.pointOfColllision = qs[2];
                cd.timeOfCollision = ts[2];
            }
            t = cd.timeOfCollision;
            return cd;
        }
        return cd;
    }

    /// <summary>
    /// Bit i of n picks the max of axis i, otherwise the min; n = 5 gives (max.x, min.y, max.z).
    /// </summary>
    private VecFixed3 Corner(BoxBody b, int n)
    {
        VecFixed3 p = new VecFixed3();
        p.x = (n & 1) > 0 ? b.Max[0] : b.Min[0];
        p.y = (n & 2) > 0 ? b.Max[1] : b.Min[1];
        p.z = (n & 4) > 0 ? b.Max[2] : b.Min[2];
        return p;
    }

    /// <summary>
    /// 线段和AABBox相交 依次判断x、y、z三个平板，在区别0的情况时需要用浮点精度EPS
    /// </summary>
    public bool SegmentAABBoxIntersect(ref AABB Box, ref LineBody Seg, ref Fix64 tinter)
    {
        // The interval [tenter, texit] starts as the whole segment and each slab narrows it; it
        // misses once it is empty, and tinter is the entry time, 0 when the start is already
        // inside.
        Fix64 tenter = Fix64.Zero;//平板分位数是帧运动分位数，0是前帧，1是后帧
        Fix64 texit = Fix64.One;
        if (!RaySlabIntersect(Box.min.x, Box.max.x, Seg.start.x, Seg.end.x, ref tenter, ref texit)) return false;
        if (!RaySlabIntersect(Box.min.y, Box.max.y, Seg.start.y, Seg.end.y, ref tenter, ref texit)) return false;
        if (!RaySlabIntersect(Box.min.z, Box.max.z, Seg.start.z, Seg.end.z, ref tenter, ref texit)) return false;

        tinter = tenter;

        return true;
    }

    public bool RaySlabIntersect(Fix64 slabmin, Fix64 slabmax, Fix64 raystart, Fix64 rayend, ref Fix64 tbenter, ref Fix64 tbexit)
    {
        Fix64 ray_dir = rayend - raystart;//移动之后的位移，方向 可能是负数，代表左或者后
        // No movement on this axis within EPS: the slab is hit only if the start coordinate lies
        // within it, and the interval is left as is.
        if (compare(rayend, raystart) == 0)
        {
            if (raystart < slabmin || raystart > slabmax) return false;
            return true;
        }
        // Fractions where the coordinate crosses each side; slab [2,4] with start 0 and end 8
        // gives 0.25 and 0.5.
        Fix64 dwellin = (slabmin - raystart) / (ray_dir);
        Fix64 dwellout = (slabmax - raystart) / (ray_dir);
        // Negative movement crosses max first, so the pair is reordered.
        if (dwellin > dwellout) swap(ref dwellin, ref dwellout);
        // The slab's span doesn't overlap the running interval, so the segment misses the box.
        if (tbenter > dwellout || dwellin > tbexit) return false;

        tbenter = VecFixed3.max(tbenter, dwellin);//进入和离开的分位数在0-1之间，会被重新刷新
        tbexit = VecFixed3.min(tbexit, dwellout);

        return true;
    }
    /// <summary>
    /// Expects a unit d (IntersectSegSphere normalizes it), so t is a distance along the ray; q is
    /// the first point on the sphere, or p itself when p starts inside.
    /// </summary>
    public int IntersectRaySphere(VecFixed3 p, VecFixed3 d, VecFixed3 sphereCenter, Fix64 sphereRad, ref Fix64 t, ref VecFixed3 q)
    {
        if (TestRaySphere(p, d, sphereCenter, sphereRad) == 0)
        {
            return 0;
        }
        VecFixed3 m = p - sphereCenter;
        Fix64 b = m.dotProductValue(d);
        // For unit d, |m + t d|^2 = r^2 becomes t^2 + 2bt + c = 0; c > 0 means p is outside the
        // sphere.
        Fix64 c = m.dotProductValue(m) - sphereRad * sphereRad;
        // Starting outside and moving away (b > 0) can't reach the sphere.
        if (c > Fix64.Zero && b > Fix64.Zero)
        {
            return 0;
        }//c大于0,且运动方向b不负    
        Fix64 discr = b * b - c;
        if (discr < Fix64.Zero)
        {
            return 0;
        }//没有交点
        b *= (Fix64)(-1);
        // The smaller root, the entry point; it is negative when p starts inside, hence the clamp
        // to 0.
        t = b - Fix64.Sqrt(discr);
        if (t < Fix64.Zero)
        {
            t = Fix64.Zero;
        }
        q = p + d * t;
        return 1;
    }
    public int IntersectSegSphere(VecFixed3 segStart, VecFixed3 segEnd, VecFixed3 sphereCenter, Fix64 sphereRad, ref Fix64 t, ref VecFixed3 q)
    {
        VecFixed3 d = segEnd - segStart;
        // A zero-length segment hits only if its point lies within the radius (equality within EPS
        // counts), at t = 0.
        if (d == VecFixed3.zero)
        {//end点和球心之间的距离小于等于半径
            if (compare(VecFixed3.DistanceSquare(segEnd, sphereCenter), sphereRad * sphereRad) <= 0)
            {
                t = Fix64.Zero;
                q = segStart;
                return 1;
            }
            return 0;
        }
        // Normalizing makes the ray t a distance, so the hit counts only if it is no farther than
        // the segment length; length 10 and distance 4 give t = 0.4.
        VecFixed3 nd = d.Normalized();
        if (TestRaySphere(segStart, nd, sphereCenter, sphereRad) == 0)
        {
            return 0;
        }
        int res = IntersectRaySphere(segStart, nd, sphereCenter, sphereRad, ref t, ref q);
        if (res == 0)
        {
            return 0;
        }//--------------------------过滤掉几种情况
        Fix64 magnitude = d.Magnitude();
        if (compare(t, magnitude) <= 0)
        {
            t = t / magnitude;
            return 1;
        }
        return 0;
    }
    private int TestRaySphere(VecFixed3 p, VecFixed3 d, VecFixed3 sphereCenter, Fix64 sphereRad)
    {
        VecFixed3 m = p - sphereCenter;
        Fix64 c = m.dotProductValue(m) - sphereRad * sphereRad;
        // Start inside or on the surface within EPS counts as a hit.
        if (c < Fix64.Zero || Fix64.Abs(c) < (EPS))
        {
            return 1;
        }
        Fix64 b = m.dotProductValue(d);
        if (b > Fix64.Zero)
        {
            return 0;
        }
        Fix64 discr = b * b - c;
        if (discr < (Fix64.Zero))
        {
            return 0;
        }
        return 1;
    }
    /// <summary>
    /// Segment sa-sb against the finite cylinder with axis p-q and radius r; t is a fraction along
    /// the segment and u the hit point.
    /// </summary>
    public int IntersectSegmentCylinder(VecFixed3 sa, VecFixed3 sb, VecFixed3 p, VecFixed3 q, Fix64 r, ref Fix64 t, ref VecFixed3 u)
    {
        VecFixed3 d = q - p;
        VecFixed3 m = sa - p;
        VecFixed3 n = sb - sa;
        Fix64 md = m.dotProductValue(d);
        Fix64 nd = n.dotProductValue(d);
        Fix64 dd = d.dotProductValue(d);
        // Both segment ends lie beyond the plane through p (md < 0 and md + nd < 0), or beyond the
        // plane through q, so there is no hit.
        if (md < Fix64.Zero && md + nd < Fix64.Zero)
        {
            return 0;
        }
        if (md > dd && md + nd > dd)
        {
            return 0;
        }
        Fix64 nn = n.dotProductValue(n);
        Fix64 mn = m.dotProductValue(n);
        Fix64 a = dd * nn - nd * nd;
        Fix64 c = m.dotProductValue(m) - r * r;
        // k equals dd times (squared distance of sa from the axis minus r * r), so k > 0 means sa
        // starts outside the radius.
        Fix64 k = dd * c - md * md;
        // a near 0 means the segment runs parallel to the axis: it hits only from inside the
        // radius, at the end plane it reaches first, or at 0 when already between the planes.
        if (Fix64.Abs(a) < (EPS))
        {
            if (k > Fix64.Zero)
            {
                return 0;
            }
            if (md < Fix64.Zero)
            {
                t = -mn / nn;
            }
            else if (md > dd)
            {
                t = (nd - mn) / nn;
            }
            else
            {
                t = Fix64.Zero;
            }
            u = sa + (sb - sa) * t;
            return 1;
        }
        Fix64 b = dd * mn - nd * md;
        Fix64 discr = b * b - a * k;
        if (discr < Fix64.Zero)
        {
            return 0;
        }
        // Smaller root of a t^2 + 2bt + k = 0, where the segment first reaches the infinite
        // cylinder.
        t = (-b - Fix64.Sqrt(discr)) / a;
        // k < 0 means sa already lies within the radius, so the segment is in the cylinder from
        // its start.
        if (t < Fix64.Zero && k < Fix64.Zero) t = Fix64.Zero;
        if (t < Fix64.Zero || t > Fix64.One)
        {
            return 0;
        }
        // The hit lies beyond p's end plane; the segment must move toward that plane and cross it
        // within radius r of p, where c + 2t(mn + t nn) is the squared distance from p minus r *
        // r.
        if (md + t * nd < Fix64.Zero)
        {
            if (compare(nd, Fix64.Zero) <= 0)
            {
                return 0;
            }
            t = -md / nd;
            u = sa + (sb - sa) * t;
            return ((c + (Fix64)(2) * t * (mn + t * nn)) <= Fix64.Zero ? 1 : 0);
        }
        else if (md + t * nd > dd)
        {
            if (compare(nd, Fix64.Zero) >= 0)
            {
                return 0;
            }
            t = (dd - md) / nd;
            u = sa + (sb - sa) * t;
            return ((c + dd - (Fix64)(2) * md + t * ((Fix64)(2) * (mn - nd) + t * nn)) <= Fix64.Zero ? 1 : 0);
        }
        u = sa + (sb - sa) * t;
        return 1;
    }
    public void swap(ref Fix64 a, ref Fix64 b)
    {
        Fix64 tmp = a;
        a = b;
        b = tmp;
    }


    // Computes closest points C1 and C2 of S1(s)=P1+s*(Q1-P1) and
    // S2(t)=P2+t*(Q2-P2), returning s and t. Function result is squared
    // distance between S1(s) and S2(t)
    private Fix64 ClosestPtSegmentSegment(VecFixed3 p1, VecFixed3 q1, VecFixed3 p2, VecFixed3 q2, ref Fix64 s, ref Fix64 t, ref VecFixed3 c1, ref VecFixed3 c2)
    {
        VecFixed3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
        Fix64 a = d1.dotProductValue(d1), e = d2.dotProductValue(d2), f = d2.dotProductValue(r);
        // Both segments are points, so the result is their squared distance.
        if (compare(a, EPS) <= 0 && compare(e, EPS) <= 0)
        {
            s = t = Fix64.Zero;
            c1 = p1; c2 = p2;
            return (c1 - c2).dotProductValue(c1 - c2);
        }
        // The first segment is a point: t projects p1 onto the second segment, clamped to [0,1].
        if (compare(a, EPS) <= 0)
        {
            s = Fix64.Zero;
            t = f / e;
            t = Clamp(t, Fix64.Zero, Fix64.One);
        }
        else
        {
            Fix64 c = d1.dotProductValue(r);
            if (compare(e, EPS) <= 0)
            {
                t = Fix64.Zero;
                s = Clamp(-c / a, Fix64.Zero, Fix64.One);
            }
            else
            {
                Fix64 b = d1.dotProductValue(d2);
                Fix64 denom = a * e - b * b;
                // For non-parallel segments s is the clamped unconstrained solution; parallel
                // segments have many closest pairs, so s = 0 is picked.
                if (compare(denom, Fix64.Zero) != 0)
                {
                    s = Clamp((b * f - c * e) / denom, Fix64.Zero, Fix64.One);
                }
                else
                {
                    s = Fix64.Zero;
                }
                t = (b * s + f) / e;
                // When t falls outside [0,1] it is clamped and s is recomputed for that endpoint.
                if (compare(t, Fix64.Zero) < 0)
                {
                    t = Fix64.Zero;
                    s = Clamp(-c / a, Fix64.Zero, Fix64.One);
                }
                else if (compare(t, Fix64.One) > 0)
                {
                    t = Fix64.One;
                    s = Clamp((b - c) / a, Fix64.Zero, Fix64.One);
                }
            }
        }
        c1 = p1 + d1 * s;
        c2 = p2 + d2 * t;
        return (c1 - c2).dotProductValue(c1 - c2);
    }
    /// <summary>
    /// Bounds use the EPS tolerance, so a value beyond a bound by less than EPS is returned
    /// unchanged.
    /// </summary>
    private Fix64 Clamp(Fix64 n, Fix64 min, Fix64 max)
    {
        Fix64 res = n;
        if (compare(res, min) < 0)
        {
            return min;
        }
        if (compare(res, max) > 0)
        {
            return max;
        }
        return n;
    }
}
