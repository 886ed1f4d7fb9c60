/*
 * Physics fragment that stays inert until Awake, then breaks loose and frees itself a random delay
 * after it touches a body.
 */
using Godot;

namespace bhss.Enemy.Element;

public partial class RigidPart : RigidBody3D
{
    public bool IsHit { get; private set; }

    [Export(PropertyHint.NodePathValidTypes, "Timer")]
    public Timer ExplosionTimer;

    public override void _Ready()
    {
        // While sleeping with no contact monitoring, the part neither moves nor raises
        // BodyEntered.
        Sleeping = true;
        ContactMonitor = false;

        Connect(SignalName.BodyEntered, new Callable(this, MethodName.OnBodyEntered));
        ExplosionTimer.Connect(Timer.SignalName.Timeout, new Callable(this, MethodName.OnExplosionDelayTimeout));
    }

    public void Awake()
    {
        // Top-level stops the parent's transform from moving the part.
        SetAsTopLevel(true);

        Sleeping = false;
        ContactMonitor = true;
    }

    private void OnBodyEntered(Node body)
    {
        IsHit = true;
        // Each new contact restarts the timer with a fresh 0.5 to 1.5 second wait, so repeated
        // hits put off the free.
        ExplosionTimer.WaitTime = GD.RandRange(0.5, 1.5);
        ExplosionTimer.Start();
    }

    private void OnExplosionDelayTimeout()
    {
        QueueFree();
    }
}
