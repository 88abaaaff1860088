/*
 * Tests of the sweep of a moving sphere against a box, and of the two-key dictionary. Sweep places
 * a sphere at a start point, moves its fixed-point transform to an end point and asks the detector
 * for the first contact with a box centred at the origin. The time comes back both in the record
 * and through t. Face, edge and corner hits are checked against hand-derived times, normals and
 * contact points, and misses and an already overlapping start are checked as well.
 */
using FixMath.NET;
using UnityEngine;
using Xunit;

public class GeometryTests
{
    private readonly DetectingMovingSphereAndAABB detector = new GameObject("Detector").AddComponent<DetectingMovingSphereAndAABB>();

    /// <summary>
    /// The position and scale are set on the transform before NTransform is added and reset, and
    /// the body component is added last.
    /// </summary>
    private static T Body<T>(float x, float y, float z, float size) where T : Body, new()
    {
        GameObject g = new GameObject(typeof(T).Name);
        g.transform.position = new Vector3(x, y, z);
        g.transform.localScale = new Vector3(size, size, size);
        g.AddComponent<NTransform>().reset();
        return g.AddComponent<T>();
    }

    /// <summary>A sphere of radius 0.5 moving from its start to its end, against a box from -1 to 1.</summary>
    private CollisionData Sweep(Vector3 from, Vector3 to, out Fix64 t)
    {
        SphereBody sphere = Body<SphereBody>(from.x, from.y, from.z, 1);
        sphere.GetComponent<NTransform>().MoveTo(new VecFixed3((Fix64)to.x, (Fix64)to.y, (Fix64)to.z));
        t = Fix64.Zero;
        return detector.IntersectMovingSphereAABB(sphere, Body<BoxBody>(0, 0, 0, 2), ref t);
    }

    private static void Near(double expected, Fix64 actual)
    {
        Assert.InRange((double)(float)actual, expected - 1e-4, expected + 1e-4);
    }

    [Fact]
    public void FaceHitIsExactWithTheFaceNormal()
    {
        Fix64 t;
        CollisionData hit = Sweep(new Vector3(-3, 0, 0), new Vector3(-1, 0, 0), out t);
        Assert.True(hit._isCollided);
        Assert.Equal(VecFixed3.left, hit.normalVector);
        // The centre travels from x = -3 toward -1 and touches the face x = -1 at x = -1.5. That
        // is 1.5 of 2 units, so t is 0.75, and the contact point is that centre.
        Near(0.75, hit.timeOfCollision);
        Near(-1.5, hit.pointOfColllision.x);
    }

    [Fact]
    public void EdgeHitIsRoundedAndMissesPassBy()
    {
        Fix64 t;
        CollisionData hit = Sweep(new Vector3(-3, 1.2f, 0), new Vector3(0, 1.2f, 0), out t);
        Assert.True(hit._isCollided);
        // At y = 1.2 the sphere meets the edge at x = -1, y = 1. The centre is 0.2 above that
        // edge, so it sits sqrt(0.25 - 0.04) = sqrt(0.21) to the left of it, after travelling 2 -
        // sqrt(0.21) of 3 units. The normal is that offset divided by the radius: (-sqrt(0.21),
        // 0.2) / 0.5.
        Near((3 - 1 - System.Math.Sqrt(0.21)) / 3, hit.timeOfCollision);
        Near(-System.Math.Sqrt(0.21) / 0.5, hit.normalVector.x);
        Near(0.4, hit.normalVector.y);

        // This centre passes about 0.64 from the edge at y = z = 1, which is beyond the radius.
        // The next sweep stops at x = -2, before the contact point at -1.5.
        Assert.False(Sweep(new Vector3(-3, 1.45f, 1.45f), new Vector3(0, 1.45f, 1.45f), out t)._isCollided);
        Assert.False(Sweep(new Vector3(-3, 0, 0), new Vector3(-2, 0, 0), out t)._isCollided);

        // Already overlapping the edge: the contact is where the sweep starts.
        hit = Sweep(new Vector3(1.2f, 1.2f, 0), new Vector3(1.1f, 1.1f, 0), out t);
        Assert.True(hit._isCollided);
        Near(0, hit.timeOfCollision);
        Near(1.2, hit.pointOfColllision.x);
        // The start lies sqrt(0.08) from the edge at (1, 1), so the offset (0.2, 0.2) over that
        // length has y = sqrt(0.5).
        Near(System.Math.Sqrt(0.5), hit.normalVector.y);
    }

    [Fact]
    public void CornerHitBlendsTheEdgeNormals()
    {
        Fix64 t;
        CollisionData hit = Sweep(new Vector3(3, 3, 3), new Vector3(0, 0, 0), out t);
        Assert.True(hit._isCollided);
        // The centre starts 2·sqrt(3) from the corner (1, 1, 1) along the diagonal and touches it
        // at 0.5, out of a path of 3·sqrt(3). The normal is the diagonal itself.
        double expected = (2 - 0.5 / System.Math.Sqrt(3)) / 3;
        Near(expected, hit.timeOfCollision);
        Near(expected, t);
        Near(1 / System.Math.Sqrt(3), hit.normalVector.x);
        Near(1 / System.Math.Sqrt(3), hit.normalVector.z);

        // The x edge is reached first, the y and z edges later through the corner sphere: the
        // contact point is the sphere's centre at the earliest time.
        hit = Sweep(new Vector3(3, 2, 3), new Vector3(0, 1.2f, 0.5f), out t);
        double first = (11.6 - System.Math.Sqrt(3.65)) / 13.78;
        Near(first, t);
        Near(3 - 3 * first, hit.pointOfColllision.x);
    }

    [Fact]
    public void MultiKeyDictionaryChecksBothKeysWithoutAddingAndItsIndexerAdds()
    {
        MultiKeyDictionary<string, int, string> actions = new MultiKeyDictionary<string, int, string>();
        Assert.False(actions.ContainsKey("user", 1));
        Assert.False(actions.ContainsKey("user"));
        actions["user"][1] = "0:0:0:0";
        Assert.True(actions.ContainsKey("user", 1));
        Assert.False(actions.ContainsKey("user", 2));
        // Reading an unknown first key through the indexer returns an empty inner map and adds
        // that key, while ContainsKey alone never adds one.
        Assert.Empty(actions["network"]);
        Assert.True(actions.ContainsKey("network"));
    }
}
