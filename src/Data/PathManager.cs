/*
 * Builds a lookup from path type to path out of the node's PathData children, then answers
 * position queries on those curves. Both query methods apply the same optional string flags: "r"
 * shifts the result so the curve's first control point becomes the origin, and "x", "y" and "z"
 * negate that component. GetPoint samples by fraction of the baked length, while GetPointIndex
 * returns a raw control point. All lookups need _Ready to have run and throw for a type with no
 * child.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace bhss.Data;

public partial class PathManager : Node
{
    public enum PathTypeEnum
    {
        NONE,
        SHIP_ON_STAGE,
        TEST_SMALL_ENEMY,
    }

    private Godot.Collections.Dictionary<PathTypeEnum, Path3D> _paths = new Godot.Collections.Dictionary<PathTypeEnum, Path3D>();

    public override void _Ready()
    {
        foreach (var node in GetChildren())
        {
            if (node is PathData pathData)
            {
                // Add rejects a second child with the same PathType instead of replacing the
                // first.
                _paths.Add(pathData.PathType, pathData);
            }
        }
    }

    public Path3D GetPath(PathTypeEnum itemId)
    {
        return _paths[itemId];
    }

    public Vector3 GetPoint(PathTypeEnum itemId, float offset, HashSet<string> flags = null)
    {
        if (flags == null)
        {
            flags = new HashSet<string>();
        }

        // With "l" the offset wraps, so 1.25 becomes 0.25; otherwise it clamps, so 1.25 becomes 1.
        offset = flags.Contains("l") ? Mathf.Wrap(offset, 0f, 1f) : Mathf.Clamp(offset, 0f, 1f);

        var curve = _paths[itemId].Curve;
        var distance = curve.GetBakedLength();
        // Offset is a fraction of the baked length: length 20 and offset 0.25 samples 5 units
        // along.
        var point = curve.SampleBaked(distance * offset);

        if (flags.Contains("r"))
        {
            var front = curve.GetPointPosition(0);
            point -= front;
        }

        point.X *= flags.Contains("x") ? -1 : 1;
        point.Y *= flags.Contains("y") ? -1 : 1;
        point.Z *= flags.Contains("z") ? -1 : 1;

        return point;
    }

    public Vector3 GetPointIndex(PathTypeEnum itemId, int index, HashSet<string> flags = null)
    {
        if (flags == null)
        {
            flags = new HashSet<string>();
        }

        var curve = _paths[itemId].Curve;
        // Out-of-range indexes snap to the ends: with 5 points, 7 gives 4 and -2 gives 0.
        index = Math.Clamp(index, 0, curve.GetPointCount() - 1);
        
        var point = curve.GetPointPosition(index);

        if (flags.Contains("r"))
        {
            var front = curve.GetPointPosition(0);
            point -= front;
        }

        point.X *= flags.Contains("x") ? -1 : 1;
        point.Y *= flags.Contains("y") ? -1 : 1;
        point.Z *= flags.Contains("z") ? -1 : 1;

        return point;
    }
}
