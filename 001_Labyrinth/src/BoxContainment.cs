/*
 * Tests box overlap by corners: IsBoxInside is true as soon as any one of the first box's eight
 * corners passes IsPointInside against the second box.
 */
using Microsoft.Xna.Framework;

public static class BoxContainment
{
    public static bool IsBoxInside(BoundingBox boundingBoxA, BoundingBox boundingBoxB)
    {
        var corners = boundingBoxA.GetCorners();
        var result = false;

        for (var i = 0; i < corners.Length; i++)
        {
            result = result || IsPointInside(corners[i], boundingBoxB);
        }

        return result;
    }

    public static bool IsPointInside(Vector3 point, BoundingBox boundingBox)
    {
        var minVertex = boundingBox.Min;
        var maxVertex = boundingBox.Max;

        // Every bound is inclusive, so a point lying exactly on a face, such as X equal to Max.X,
        // counts as inside.
        return point.X >= minVertex.X && point.X <= maxVertex.X &&
               point.Y >= minVertex.Y && point.Y <= maxVertex.Y &&
               point.Z >= minVertex.Z && point.Z <= maxVertex.Z;
    }
}
