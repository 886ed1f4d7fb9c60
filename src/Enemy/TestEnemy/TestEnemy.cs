using Godot;

namespace bhss.Enemy.TestEnemy;

public partial class TestEnemy : AbstractEnemyBase
{
}
