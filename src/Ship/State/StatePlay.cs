/*
 * Ship state for free play: each physics tick it sets the owner's velocity from the joystick,
 * clamps it to a box, updates tilt, and emits the gatling-gun signal while fire_f is held. OnEnter
 * must run before any update, since it fetches the autoload Signals node that both handlers emit
 * on.
 */
namespace bhss.Ship.State;

using bhss.FSM;
using bhss.Game;
using Godot;

public partial class StatePlay : AbstractState<ShipBase>
{
    private const float CLAMP_Y_UP = 1.5f;
    private const float CLAMP_Y_DOWN = -CLAMP_Y_UP;

    private const float ACCELERATION = 0.1f;
    private const float MAX_SPEED = 3.0f;


    private float _currentSpeed = MAX_SPEED;

    private Signals _signals;


    public override void OnEnter()
    {
        _signals = GetNode<Signals>("/root/autoload_signals");

        GD.Print("StatePlay.Enter()");
    }

    public override void OnPhysicsUpdate(double delta)
    {
        // _currentSpeed starts at MAX_SPEED and nothing here lowers it, so this MoveToward keeps
        // it at 3.0.
        _currentSpeed = (float)Mathf.MoveToward(_currentSpeed, MAX_SPEED, ACCELERATION * delta);

        //
        // 移動
        //
        if (Owner.Joystick.Length() > 0)
        {
            Owner.Velocity = new Vector3(Owner.Joystick.X * _currentSpeed, Owner.Joystick.Y * _currentSpeed, 0);
        }
        else
        {
            // With no stick input, each tick cuts velocity by up to _currentSpeed per axis, so at
            // 3.0 any clamped velocity stops in one tick.
            Owner.Velocity = new Vector3(
                Mathf.MoveToward(Owner.Velocity.X, 0, _currentSpeed),
                Mathf.MoveToward(Owner.Velocity.Y, 0, _currentSpeed),
                0);
        }
        // The X range is asymmetric, from -3 to 2.75.
        Owner.Velocity = Owner.Velocity with
        {
            X = Mathf.Clamp(Owner.Velocity.X, -MAX_SPEED, MAX_SPEED - 0.25f),
            Y = Mathf.Clamp(Owner.Velocity.Y, CLAMP_Y_DOWN, CLAMP_Y_UP)
        };

        //
        // 傾き
        //
        Owner.UpdateRotation(delta);


        if (Input.IsActionPressed("fire_f"))
        {
            _signals.EmitSignal(Signals.SignalName.Signal_ShootGatlingGun);
        }
    }

    public override void OnInput(InputEvent inputEvent)
    {
        switch (inputEvent)
        {
            case InputEventKey:
            case InputEventJoypadButton:
                {
                    if (inputEvent.IsActionPressed("fire_f") &&
                        !inputEvent.IsEcho())
                    {
                        _signals.EmitSignal(Signals.SignalName.Signal_ShootGatlingGun);
                    }
                

                    break;
                }
        }
    }
}
