/*
 * Enemy state that advances along the small-enemy path each physics tick, adding elapsed seconds
 * to PathPos.
 */
using Godot;
using bhss.Data;

namespace bhss.Enemy.TestSmallEnemy.State;

public partial class StateB : FSM.AbstractState<AbstractEnemyBase>
{
	public override void OnEnter()
	{
		Owner.PathSpeed = 20;
		GD.Print($"{Owner.Name} enter state B");

		// Enemies deployed at or below Y zero get the "y" path flag.
		if (Owner.DeployPosition.Y <= 0)
		{
			Owner.PathFlag.Add("y");
		}

		Owner.State.Play("B", customSpeed: 1.0f);
	}

	public override void OnPhysicsUpdate(double delta)
	{
		Owner.PathPos += (float)delta;

		Owner.PathTransition(PathManager.PathTypeEnum.TEST_SMALL_ENEMY);
	}
}
