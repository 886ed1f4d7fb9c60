/*
 * Scene path node that records which path type it stands for.
 */
using Godot;

namespace bhss.Data;

public partial class PathData : Path3D
{
    [Export(PropertyHint.Enum)] public PathManager.PathTypeEnum PathType { get; set; }
}
