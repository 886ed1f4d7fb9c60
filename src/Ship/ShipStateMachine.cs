using Godot;
using bhss.FSM;

namespace bhss.Ship;

public partial class ShipStateMachine : AbstractStateMachine<ShipBase>
{
}
