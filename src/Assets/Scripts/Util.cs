using UnityEngine;

public static class Util
{
    //returns plane eq as vector4 x,y,z = normal and w=plane eq
    public static Vector4 getPlaneEquation(Vector3 origin, Vector3 normalV)
    {
        // Points p on the plane satisfy Dot(normal, p) == w. For example, normal (0,1,0) through
        // origin (0,2,0) gives (0,1,0,2), which is the plane y = 2.
        return new Vector4(normalV.x, normalV.y, normalV.z, Vector3.Dot(normalV, origin));
    }

    //finds intersection between a plane and a ray.
    //ray must not necessarily contain origin point
    //vector origin is directly translatable. vector direction must be normalized
    //return ray origin if origin is point on plane --- return NaN vector if ray is parallel to plane
    public static Vector3 getPlaneVectorIntersection(Vector4 plane, Vector3 vOrigin, Vector3 vDirection)
    {
        // The Vector4 plane converts implicitly to a Vector3 here, dropping w, so only the normal
        // takes part in both dot products.
        float normalDotDirection = Vector3.Dot(plane, vDirection);
        float originToPlane = plane.w - Vector3.Dot(plane, vOrigin);
        // This is checked before the parallel case, so a ray lying in the plane returns its origin
        // rather than NaN. Both checks are exact float compares.
        if (originToPlane == 0.0f)
        {
            return vOrigin;
        }
        if (normalDotDirection == 0.0f)
        {
            return new Vector3(float.NaN, float.NaN, float.NaN);
        }
        // Example: plane y = 2, origin (0,0,0), direction (0,1,0) gives 2 / 1 = 2, so the result
        // is (0,2,0). A negative value still gives a point behind the origin.
        float distanceAlongRay = originToPlane / normalDotDirection;
        return vOrigin + distanceAlongRay * vDirection;
    }

    //search point on line whose distance is shortest from another point (origin of line needs not to be aligned with line)
    public static Vector3 FindNearestPointOnLine(Vector3 origin, Vector3 direction, Vector3 point)
    {
        // The direction is a by-value copy, so the caller's vector is not changed. A near-zero
        // direction normalizes to zero in Unity, and then the result is the origin.
        direction.Normalize();
        float distanceAlongLine = Vector3.Dot(point - origin, direction);
        return origin + direction * distanceAlongLine;
    }

    //pick a random object of a collection
    public static Object pickRandom(Object[] coll)
    {
        // Random.Range with int arguments excludes the maximum, so indices run from 0 to Length-1.
        // An empty array gives index 0 and throws IndexOutOfRangeException.
        int i = Random.Range(0, coll.Length);
        return coll[i];
    }

    //set y axis value of vector
    public static Vector3 setYValueOfVector(Vector3 vector, float value)
    {
        return new Vector3(vector.x, value, vector.z);
    }
}
