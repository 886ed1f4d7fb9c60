/*
 * Bullets are reusable physics bodies that Init activates at a position and Sleep deactivates by
 * disabling their shapes, hiding the mesh and clearing Active. While active, each physics tick
 * moves the bullet by a fixed local step and counts down a one-second lifetime. Leaving the
 * screen, reaching zero lifetime or touching an enemy area all end in Sleep. A hit that deals
 * damage also spawns an effect on the globals' ship plane.
 */
using bhss.Enemy;
using bhss.Game;
using Godot;

namespace bhss.Ship.Weapon.Bullet;
public partial class Bullet : RigidBody3D
{
    [Export(PropertyHint.NodePathValidTypes, "CollisionShape3D")]
    public CollisionShape3D CollisionShape;
    [Export(PropertyHint.NodePathValidTypes, "MeshInstance3D")]
    public MeshInstance3D MeshInstance;
    [Export(PropertyHint.NodePathValidTypes, "Area3D")]
    public Area3D EnemyAreaCollider;
    [Export(PropertyHint.NodePathValidTypes, "CollisionShape3D")]
    public CollisionShape3D EnemyCollisionShape;
    [Export(PropertyHint.NodePathValidTypes, "VisibleOnScreenNotifier3D")]
    public VisibleOnScreenNotifier3D VisibleOnScreen;

    [Export()]
    public int Power = 1;
    [Export()]
    public bool PenetrateEnemy = false;
    [Export()]
    public bool PenetrateObstacle = false;

    /// <summary>
    /// Gates _PhysicsProcess, so a slept bullet does nothing until Init is called again.
    /// </summary>
    public bool Active { get; private set; }
    public float Speed = .1f;
    private PackedScene _hitEfx = ResourceLoader.Load<PackedScene>("res://scenes/efx/bullet_efx/gatling_bullet_efx.tscn");

    private Vector2 _velocity = Vector2.Zero;
    private float _ttl;
    private Globals _globals;

    public override void _Ready()
    {
        _globals = GetNode<Globals>("/root/autoload_globals");
        // Signals are connected once in _Ready, so they stay wired across every Init/Sleep cycle
        // of the same instance.
        VisibleOnScreen.Connect(VisibleOnScreenNotifier3D.SignalName.ScreenExited, new Callable(this, MethodName.ScreenExited));
        EnemyAreaCollider.Connect(Area3D.SignalName.AreaEntered, new Callable(this, MethodName.OnEnemyAreaEntered));
        EnemyAreaCollider.Connect(Area3D.SignalName.BodyEntered, new Callable(this, MethodName.OnEnemyBodyEntered));

        // An angle of 0 gives (Speed, 0), so with Speed .1 the bullet steps 0.1 along its local X
        // each physics tick. Speed is read only here, so changing it after _Ready has no effect.
        _velocity = PolarToCartesian(Speed, Mathf.DegToRad(0));
    }

    public void Init(Vector3 position)
    {
        GlobalPosition = position;
        CollisionShape.Disabled = false;
        EnemyCollisionShape.Disabled = false;
        MeshInstance.Visible = true;

        Sleeping = false;

        Active = true;
        // Lifetime in seconds, decremented by the physics delta.
        _ttl = 1.0f;
    }

    public void Sleep()
    {
        CollisionShape.Disabled = true;
        EnemyCollisionShape.Disabled = true;
        MeshInstance.Visible = false;

        Sleeping = true;

        Active = false;
    }

    public override void _PhysicsProcess(double delta)
    {
        if (!Active)
        {
            return;
        }

        // A zero-length motion moves nothing; the actual movement is the Translate that follows.
        MoveAndCollide(Vector3.Zero, testOnly: false);
        // Translate is applied in the bullet's local frame, so the bullet's rotation decides its
        // world direction.
        Translate(new Vector3(_velocity.X, _velocity.Y, 0));

        _ttl -= (float)delta;
        if (_ttl > 0f)
        {
            return;
        }

        Sleep();
    }

    private void OnEnemyAreaEntered(Area3D area)
    {
        if (area is AbstractEnemyBase enemy)
        {
            // The effect appears only when Damage returns a positive value, but the bullet sleeps
            // after any enemy contact.
            if (enemy.Damage(Power) > 0)
            {
                Node3D node = _hitEfx.Instantiate<Node3D>();
                // The effect is parented to the ship plane rather than the bullet, so it stays
                // visible after the bullet hides.
                _globals.ShipPlane.AddChild(node);
                node.GlobalPosition = GlobalPosition;
            }
            Sleep();
        }
    }

    private void OnEnemyBodyEntered(Node3D node)
    {
    }

    private void ScreenExited()
    {
        Sleep();
    }

    private Vector2 PolarToCartesian(float r, float th) => new(r * Mathf.Cos(th), r * Mathf.Sin(th));
}
