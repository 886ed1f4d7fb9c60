/*
 * Declares two parameterless signals: ship plane ready, and gatling gun fired.
 */
namespace bhss.Game;

using Godot;

public partial class Signals : Node
{
    [Signal]
    public delegate void Signal_ShipPlaneReadyEventHandler();

    [Signal]
    public delegate void Signal_ShootGatlingGunEventHandler();
    

}
