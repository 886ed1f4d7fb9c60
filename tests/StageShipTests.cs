/*
 * Checks the stage and the player ship on a stage built by World.Stage: the ship plane, music fade
 * in and plane motion, spawning by path, the ship's entry into play, keyboard and stick input with
 * their speeds and bounds, and damage with its time slow-down. Most tests first run 4.1 s so the
 * ship has left its entry state and takes input. The ship's state is read from the state machine
 * at "%fsm".
 */
using bhss.Audio.Enum;
using bhss.Audio.Management;
using bhss.Enemy;
using bhss.Ship;
using bhss.Ship.State;
using bhss.Stage;

namespace bhss.Tests;

public class StageShipTests
{
    private static ShipBase Ship(Globals globals) => (ShipBase)globals.Ship;

    private static object State(Globals globals) => globals.Ship.GetNode<ShipStateMachine>("%fsm").GetCurrentState();

    /// <summary>
    /// Sends a joypad motion event with the default device through Input.ParseInputEvent, as a real
    /// stick would.
    /// </summary>
    private static void Stick(JoyAxis axis, float value) =>
        Input.ParseInputEvent(new InputEventJoypadMotion { Axis = axis, AxisValue = value });

    [Fact]
    public void StageSetsThePlaneFadesInTheMusicMovesAndSpawns()
    {
        var (tree, globals) = World.Stage();
        var stage = tree.Root.GetNode<StageBase>("stage");
        Assert.Same(stage.GetNode("ship_plane"), globals.ShipPlane);
        tree.Run(6);
        var music = tree.Root.GetNode<AudioManager>("autoload_audio").GetPlayer(AudioSfxEnum.BGM_STAGE_1);
        Assert.Equal((true, -5f), (music.Playing, music.VolumeDb));
        // 6 of 60 s along the 10-unit path.
        Assert.Equal(1f, globals.ShipPlane.Position.X, 0.02f);

        // A path to no node is ignored: only spawn_a's single enemy appears.
        stage.Spawn("ship_plane/spawn_a");
        stage.Spawn("ship_plane/missing");
        tree.Run(0.05);
        Assert.Single(World.On<AbstractEnemyBase>(globals));
    }

    [Fact]
    public void ShipEntersOnItsPathThenPlays()
    {
        var (tree, globals) = World.Stage();
        var ship = (Player.Debug.Player)globals.Ship;
        // The ship starts in StateEnterStage with its exhaust playing "enter_stage" and its model
        // rolled 720 degrees.
        Assert.IsType<StateEnterStage>(State(globals));
        Assert.Equal("enter_stage", (string)ship.Exhaust.GetNode<AnimationPlayer>("%animation").CurrentAnimation);
        Assert.Equal(720f, ship.Model.RotationDegrees.X);
        tree.Run(2);
        // At 2 s it is near x -4 and the roll has started to unwind; by 4.1 s it is in StatePlay
        // at (-2, 0, 0) with the roll back at 0.
        Assert.Equal(-4f, ship.Position.X, 0.05f);
        Assert.True(ship.Model.RotationDegrees.X < 700f);
        tree.Run(2.1);
        Assert.IsType<StatePlay>(State(globals));
        Assert.Equal(new Vector3(-2, 0, 0), ship.Position);
        Assert.Equal(0f, ship.Model.RotationDegrees.X, 0.01f);
    }

    [Fact]
    public void KeysMoveAndTiltTheShipWithinItsBounds()
    {
        var (tree, globals) = World.Stage();
        var ship = Ship(globals);
        tree.Run(4.1);
        World.Press(Key.Up);
        tree.Run(0.2);
        // Up sets the joystick to (0, 1), gives a vertical speed of 1.5 and tilts the model.
        Assert.Equal(new Vector2(0, 1), ship.Joystick);
        Assert.Equal(1.5f, ship.Velocity.Y);
        Assert.True(ship.Model.Rotation.X > 0.1f);
        tree.Run(2);
        // Two more seconds of holding up stop the ship at the bound y 1.55.
        Assert.Equal(1.55f, ship.Position.Y);

        World.Press(Key.Up, false);
        World.Press(Key.Left);
        tree.Run(0.1);
        // Moving left runs at 3, and with every key released the velocity is zero within one 0.05
        // s step.
        Assert.Equal(-3f, ship.Velocity.X);
        World.Press(Key.Left, false);
        tree.Run(0.05);
        Assert.Equal(Vector3.Zero, ship.Velocity);
    }

    [Fact]
    public void StickHasADeadZoneAndTheRightSpeedIsCapped()
    {
        var (tree, globals) = World.Stage();
        var ship = Ship(globals);
        tree.Run(4.1);
        Stick(JoyAxis.LeftX, 0.005f);
        // 0.005 is inside the dead zone, so the stick reads zero.
        Assert.Equal(Vector2.Zero, ship.Joystick);
        // Past the dead zone the length is rescaled from 0.01..1 to 0..1.
        Stick(JoyAxis.LeftX, 0.505f);
        // Traced: (0.505 - 0.01) / 0.99 = 0.5.
        Assert.Equal(0.5f, ship.Joystick.X, 0.001f);
        Stick(JoyAxis.LeftY, -1f);
        // With y at -1 as well, the joystick length is held at 1.
        Assert.Equal(1f, ship.Joystick.Length(), 0.001f);
        Stick(JoyAxis.LeftY, 0f);
        Stick(JoyAxis.LeftX, 1f);
        tree.Run(0.05);
        // Full right gives 2.75, less than the 3 of full left.
        Assert.Equal(2.75f, ship.Velocity.X);

        // Another device's stick, or a ship that takes no input, changes nothing.
        Input.ParseInputEvent(new InputEventJoypadMotion { Device = 1, Axis = JoyAxis.LeftX, AxisValue = -1f });
        ship.ReceiveInputs = false;
        Stick(JoyAxis.LeftX, -1f);
        // The joystick keeps (1, 0) from the full-right event.
        Assert.Equal(new Vector2(1, 0), ship.Joystick);
    }

    [Fact]
    public void DamageSlowsTimeDownForTwoSecondsThenRestoresIt()
    {
        var (tree, globals) = World.Stage();
        var ship = Ship(globals);
        tree.Run(4.1);
        ship.Damage();
        Assert.IsType<StateDamage>(State(globals));
        // Damage switches to StateDamage, sets Engine.TimeScale to 0.01 and adds two effects under
        // EfxTmp.
        Assert.Equal(0.01, Engine.TimeScale);
        Assert.Equal(2, ship.EfxTmp.GetChildren().Count);
        // Hit again while destroyed, it stays in the one damage state.
        var damage = State(globals);
        ship.Damage();
        Assert.Same(damage, State(globals));
        Assert.Equal(2, ship.EfxTmp.GetChildren().Count);
        tree.Run(1.9);
        Assert.Equal(0.01, Engine.TimeScale);
        tree.Run(0.2);
        // The scale is still 0.01 at 1.9 s, 0.5 by 2.1 s, and back to 1 a second later.
        Assert.Equal(0.5, Engine.TimeScale);
        tree.Run(1);
        Assert.Equal(1.0, Engine.TimeScale);
        // Destroyed, it drifts past the bounds.
        tree.Run(1.5);
        Assert.True(ship.Position.Y < -1.5f);

        var state = State(globals);
        ship.IsInvincible = true;
        // An invincible ship ignores damage: its state and the time scale stay as they were.
        ship.Damage();
        Assert.Same(state, State(globals));
        Assert.Equal(1.0, Engine.TimeScale);
    }
}
