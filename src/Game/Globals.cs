namespace bhss.Game;

using Godot;

public partial class Globals : Node
{

    //
    // プロパティではない
    //
    public Node3D Ship;
    /// <summary>
    /// These are public fields that stay null until something assigns them.
    /// </summary>
    public Node3D ShipPlane;

    // 弾消滅
    public int BulletVanishCount;

}
