/*
 * After base setup, fetches the exhaust node and pushes the enter-stage state onto the ship's
 * state machine.
 */
namespace bhss.Player.Debug;

using Element;
using Ship;
using Ship.State;

public partial class Player : ShipBase
{
    public ShipExhaust Exhaust { get; private set; }
    public override void _Ready()
    {
        base._Ready();

        //
        // %演算子でpublic get set
        //
        Exhaust = GetNode<ShipExhaust>("%ship_exhaust");


        Fsm.Push(
            new StateEnterStage());
    }
}
