/*
 * Player ship body. It reads this player's joystick or keyboard input into Joystick and moves by
 * Velocity each physics step, though this class never sets Velocity. After each step it keeps the
 * ship inside a fixed box, and UpdateRotation tilts the model toward the vertical velocity. On
 * ready it registers itself in Globals, and Damage hands hits to the state machine.
 */
using Godot;
using bhss.Game;

namespace bhss.Ship;

public partial class ShipBase : CharacterBody3D
{
	[Export] public float RotationAngle = 30f;
	[Export] public float RotationSpeed = 5;
	[Export] public bool IsInvincible = false;

	public bool IsDestroyed;

	public int PlayerIndex = 0;
	public Vector2 Joystick = Vector2.Zero;
	public bool ReceiveInputs = true;
	private float _inputDeadZone = 0.01f;

	private float _currentSpeed;

	public Node3D Model;
	public Node3D EfxTmp;

	protected ShipStateMachine Fsm;
	private Globals _globals;

	public override void _Ready()
	{
		_globals = GetNode<Globals>("/root/autoload_globals");
		_globals.Ship = this;

		Fsm = GetNode<ShipStateMachine>("%fsm");
		Model = GetNode<Node3D>("%model");
		EfxTmp = GetNode<Node3D>("%efx_tmp");
	}

	public enum PositionHorizontalEnum
	{
		LEFT,
		RIGHT,
		CENTER,
	}

	public enum PositionVerticalEnum
	{
		UP,
		DOWN,
		CENTER,
	}

	public void Damage()
	{
		// fungsi ini harusnya akan di panggil ketika tertabrak obstacle / di tembak musuh / peluru musuh
		if (IsInvincible || IsDestroyed)
		{
			return;
		}

		// Damage is left to StateDamage in the state machine. The guard above means a destroyed or
		// invincible ship pushes no new state.
		Fsm.Push(new Ship.State.StateDamage());
	}


	public override void _PhysicsProcess(double delta)
	{
		// Motion runs even when the ship is destroyed, but the clamp below is skipped then, so a
		// destroyed ship can leave the box.
		MoveAndCollide(
			Velocity * (float)delta,
			testOnly: false,
			safeMargin: 0.001f,
			recoveryAsCollision: false,
			maxCollisions: 1
		);

		if (IsDestroyed)
		{
			return;
		}

		Vector3 position = Position;
		position.X = Mathf.Clamp(Position.X, -3f, 2.75f);
		position.Y = Mathf.Clamp(Position.Y, -1.5f, 1.55f);
		// Forcing Z to zero keeps the ship on its parent's plane after collisions push it.
		position.Z = 0;
		Position = position;
	}


	public override void _Input(InputEvent @event)
	{
		base._Input(@event);

		// Events from other devices, or any event while ReceiveInputs is false, leave Joystick
		// unchanged.
		if (@event.Device != PlayerIndex || !ReceiveInputs)
		{
			return;
		}

		if (@event.IsAction("ui_left") || @event.IsAction("ui_right") || @event.IsAction("ui_down") || @event.IsAction("ui_up"))
		{
			switch (@event)
			{
				case InputEventJoypadMotion n:
					// The stick's Y axis is negated so that pushing up gives positive Y.
					Joystick = new Vector2(Input.GetJoyAxis(PlayerIndex, JoyAxis.LeftX), -Input.GetJoyAxis(PlayerIndex, JoyAxis.LeftY));
					float length = Joystick.Length();
					if (length <= _inputDeadZone)
					{
						Joystick = Vector2.Zero;
					}
					else
					{
						if (length > 1f)
						{
							Joystick /= length;
						}
						else
						{
							// Lengths above the dead zone are rescaled to the range 0 to 1. For
							// example, length 0.5 gives InverseLerp(0.01, 1, 0.5) ≈ 0.495, so the
							// vector shrinks to length 0.495.
							Joystick *= Mathf.InverseLerp(_inputDeadZone, 1f, length) / length;
						}
					}

					break;
				case InputEventKey _:
					Joystick = Input.GetVector("ui_left", "ui_right", "ui_down", "ui_up");
					break;
			}

			// Marking the event handled stops other nodes from receiving the same movement action.
			GetViewport().SetInputAsHandled();
		}
	}

	public void UpdateRotation(double delta)
	{
		// The pitch scales with vertical speed. With Velocity.Y at 1 and RotationAngle at 30, the
		// target is 30° (≈0.524 rad). Each frame moves delta·RotationSpeed of the way, about 0.083
		// at 60 fps.
		float targetPitch = Velocity.Y * Mathf.DegToRad(RotationAngle);
		float angle = Mathf.Lerp(Model.Rotation.X, targetPitch, (float)delta * RotationSpeed);

		Model.Rotation = new Vector3(angle, Model.Rotation.Y, Model.Rotation.Z);
	}

	public PositionHorizontalEnum GetPositionHorizontal()
	{
		float position = Position.X;
		// The ship counts as centre when X is between -1 and 1 inclusive.
		if (position < -1.0f)
		{
			return PositionHorizontalEnum.LEFT;
		}
		else if (position > 1.0f)
		{
			return PositionHorizontalEnum.RIGHT;
		}

		return PositionHorizontalEnum.CENTER;
	}

	public PositionVerticalEnum GetPositionVertical()
	{
		float position = Position.Y;
		if (position > 0.5f)
		{
			return PositionVerticalEnum.UP;
		}
		else if (position < -0.5f)
		{
			return PositionVerticalEnum.DOWN;
		}

		return PositionVerticalEnum.CENTER;
	}
}
