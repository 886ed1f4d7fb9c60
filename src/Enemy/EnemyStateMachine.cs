using bhss.FSM;

namespace bhss.Enemy;

public partial class EnemyStateMachine : AbstractStateMachine<AbstractEnemyBase>
{
}
