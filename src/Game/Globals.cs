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

    // Collision layer numbers, 1 to 32, as GetCollisionLayerValue takes them.
    public enum Layer
    {
        SHIELD_BARRIER = 1,
        PLAYER = 2,
        OBSTACLE = 3
    }

}
