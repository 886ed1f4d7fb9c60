/*
 * Base for enemy bullets: wires the collision and off-screen signals when ready, then on each hit
 * decides whether to spawn a vanish effect, free itself or damage the ship. Subclasses handle
 * movement and can react to player hits through OnPlayerHit. Effects are added under the global
 * ship plane.
 */
#region

using bhss.Enemy.Weapon;
using bhss.Game;
using bhss.Ship;
using Godot;

#endregion

namespace bhss.Enemy.Weapon.Bullet {
/// <summary>
/// Bullet base class.
/// </summary>
public abstract partial class AbstractBulletBase : Area3D {
  public EnemyWeaponBase.BulletBehaviorEnum Behavior;
  protected Globals Globals;
  [Export(PropertyHint.NodePathValidTypes, "PackedScene")]
  public PackedScene VanishEfxPlayer { get; set; }

  [Export(PropertyHint.NodePathValidTypes, "PackedScene")]
  public PackedScene VanishEfxObstacle { get; set; }

  [Export]
  public bool VanishOnHitPlayer = true;

  [Export]
  public bool VanishOnHitObstacle = true;

  [Export]
  public bool VanishOnHitShield = true;

  [Export]
  public bool EfxOnHitObstacle = true;

  [Export]
  public bool QueueFreeOnOffscreen = true;

  public Vector3 Direction { get; set; } = Vector3.Zero;
  public float Speed { get; set; } = 0.025f;
  private double _timer;

  public override void _Ready() {
    // Every vanish path adds its effect under Globals.ShipPlane, so this lookup has to happen
    // before any hit.
    Globals = GetNode<Globals>("/root/autoload_globals");
    AreaEntered += OnBulletAreaEntered;
    BodyEntered += OnBulletBodyEntered;
    GetNode<VisibleOnScreenNotifier3D>("%notifier").ScreenExited += OnScreenExited;
  }

  public override void _PhysicsProcess(double delta) {
    _timer += delta;
  }

  protected virtual void OnPlayerHit() { }

  private void VanishOnPlayerHit() {
    // Runs only when VanishOnHitPlayer is set, and the player effect scene is always instantiated
    // here.
    var n = VanishEfxPlayer.Instantiate<Node3D>();
    Globals.ShipPlane.AddChild(n);
    n.GlobalPosition = GlobalPosition;
    QueueFree();
  }

  private void VanishOnObstacleHit() {
    if (EfxOnHitObstacle) {
      var n = VanishEfxObstacle.Instantiate<Node3D>();
      Globals.ShipPlane.AddChild(n);
      n.GlobalPosition = GlobalPosition;
    }
    QueueFree();
  }

  #region SIGNALS

  private void OnBulletAreaEntered(Area3D area) {
    if (area.GetCollisionLayerValue((int)Globals.Layer.SHIELD_BARRIER)) {
      if (VanishOnHitShield) {
        VanishOnObstacleHit();
        Globals.BulletVanishCount += 1;
        QueueFree();
      }
    }
  }

  private void OnBulletBodyEntered(Node3D body) {
    if (body is not PhysicsBody3D physicsBody) return;

    // The player layer is checked first, so a body on both the player and obstacle layers is
    // treated as the player only.
    if (physicsBody.GetCollisionLayerValue((int)Globals.Layer.PLAYER)) {
      // OnPlayerHit runs before the bullet is queued for freeing, and the ship still takes damage
      // when the bullet vanishes.
      OnPlayerHit();

      if (VanishOnHitPlayer) {
        VanishOnPlayerHit();
      }

      if (physicsBody is ShipBase shipBase) {
        shipBase.Damage();
      }
    }
    else if (physicsBody.GetCollisionLayerValue((int)Globals.Layer.OBSTACLE)) {
      VanishOnObstacleHit();
    }
  }

  private void OnScreenExited() {
    if (QueueFreeOnOffscreen) {
      QueueFree();
    }
  }

  #endregion
}
}
