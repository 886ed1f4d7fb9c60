/*
 * Moves the bullet each physics step, either toward the ship or straight ahead, re-aiming and
 * easing its speed toward 0.010 according to the behaviour flags.
 */
using Godot;

namespace bhss.Enemy.Weapon.Bullet;

public partial class AimShipBasic : AbstractBulletBase {
  public override void _PhysicsProcess(double delta) {
    base._PhysicsProcess(delta);

    if (Direction == Vector3.Zero) {
      Direction = GlobalPosition.DirectionTo(Globals.Ship.GlobalPosition);
    }

    if ((Behavior &
      (EnemyWeaponBase.BulletBehaviorEnum.AIM_SHIP |
        EnemyWeaponBase.BulletBehaviorEnum.AIM_SHIP_SLOWDOWN)) != 0) {
      Direction = GlobalPosition.DirectionTo(Globals.Ship.GlobalPosition);
    }

    if ((Behavior &
      (EnemyWeaponBase.BulletBehaviorEnum.AIM_SHIP_SLOWDOWN |
        EnemyWeaponBase.BulletBehaviorEnum.STRAIGHT_SLOWDOWN)) != 0) {
      // Each step keeps 85% of the gap to 0.010, so a speed of 0.025 becomes 0.02275 after one
      // step.
      Speed = Mathf.Lerp(Speed, 0.010f, 0.15f);
    }

    Translate(Direction * Speed);
  }
}
