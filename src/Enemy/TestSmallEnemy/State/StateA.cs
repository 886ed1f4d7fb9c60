/*
 * On entering, logs the owner's name, adds the "y" path flag when deployed at or below zero Y, and
 * plays animation "A".
 */
#region

using bhss.FSM;
using Godot;
using bhss.Enemy.TestSmallEnemy;

#endregion

namespace bhss.Enemy.TestSmallEnemy.State;

public partial class StateA : AbstractState<AbstractEnemyBase> {
  public override void OnEnter() {
    GD.Print($"{Owner.Name} enter state A");
    if (Owner.DeployPosition.Y <= 0) {
      Owner.PathFlag.Add("y");
    }

    Owner.State.Play("A");
  }

  public override void OnPhysicsUpdate(double delta) { }
}
