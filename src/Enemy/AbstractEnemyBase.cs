/*
 * Holds an enemy area's hit points, handles its death and moves it along shared paths. _Ready
 * fetches two autoload nodes, ties the notifier's screen signals to an off-screen flag, and
 * collects the weapon children of the weapon mount. Each physics frame, an enemy that is off
 * screen with QueueFreeScreenOut set runs OnQueueFreeScreenOut and is then freed. Damage lowers
 * Hp, and on the hit that takes it below 1 it applies the death action and spawns an explosion.
 */
using System;
using System.Collections.Generic;
using bhss.Data;
using bhss.Efx.EnemyEfx.Explosion.Parts;
using bhss.Enemy.Spawn;
using bhss.Enemy.Weapon;
using bhss.Game;
using Godot;
using Godot.Collections;

namespace bhss.Enemy;

public abstract partial class AbstractEnemyBase : Area3D
{
	#region EXPORT

	[Export] public int Hp;
	[Export] public int Score;
	[Export] public DeathActionEnum DeathAction;
	[Export(PropertyHint.ColorNoAlpha)] public Color ExplosionColor = Colors.White;
	[Export] public PackedScene ExplosionScene;
	[Export] public EnemyStateMachine Fsm;
	[Export] public VisibleOnScreenNotifier3D ScreenNotifier;
	[Export] public AnimationPlayer State;
	[Export] public bool QueueFreeScreenOut;

	#endregion

	public Array<EnemyWeaponBase> Weapons = new Array<EnemyWeaponBase>();

	public SpawnPoint SpawnPoint;
	public SpawnPoint.VariationEnum Variation;
	public float PathSpeed = 10f;
	public readonly HashSet<string> PathFlag = new();

	public float PathPos;
	public float PathOffset;
	public Vector3I DeployPosition = Vector3I.Zero;

	private bool _isExitCamera = false;

	public PathManager PathManager;

	private Globals _globals;

	public override void _Ready()
	{
		_globals = GetNode<Globals>("/root/autoload_globals");
		PathManager = GetNode<PathManager>("/root/autoload_paths");

		ScreenNotifier.Connect(VisibleOnScreenNotifier3D.SignalName.ScreenExited, new Callable(this, MethodName.OnScreenExited));
		ScreenNotifier.Connect(VisibleOnScreenNotifier3D.SignalName.ScreenEntered, new Callable(this, MethodName.OnScreenEntered));

		Node3D weaponMount = GetNode<Node3D>("%weapon_mount");
		// Only children that are EnemyWeaponBase are kept; other nodes under the mount are
		// skipped.
		foreach (Node child in weaponMount.GetChildren())
		{
			switch (child)
			{
				case EnemyWeaponBase weapon:
					Weapons.Add(weapon);
					break;
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (_isExitCamera && QueueFreeScreenOut)
		{
			GD.Print($"{Name} queue free screen out");
			// The subclass hook runs before QueueFree is called.
			OnQueueFreeScreenOut();
			QueueFree();
		}
	}

	public virtual int Damage(int atk)
	{
		// Once Hp is at or below zero, further hits change nothing and return Hp as is, so the
		// death branch cannot fire twice.
		if (Hp <= 0) return Hp;

		Hp -= atk;
		switch (Hp)
		{
			// For example, Hp 3 hit by 5 becomes -2 and takes this branch, while Hp 5 hit by 3
			// leaves 2 and no explosion; HIDE and CONTINUE keep the node but still explode.
			case < 1:
				switch (DeathAction)
				{
					case DeathActionEnum.DELETE:
						QueueFree();
						break;
					case DeathActionEnum.HIDE:
						break;
					case DeathActionEnum.CONTINUE:
						break;
					default:
						// An unlisted value throws here, before any explosion is emitted.
						throw new ArgumentOutOfRangeException();
				}

				EmitExplosion();
				break;
		}

		return Hp;
	}

	protected void EmitExplosion()
	{
		Parts explosion = ExplosionScene.Instantiate<Parts>();
		_globals.ShipPlane.AddChild(explosion);
		explosion.SetColor(ExplosionColor);
		// The position is set after the explosion joins the ship plane.
		explosion.GlobalPosition = GlobalPosition;
	}


	protected virtual void OnQueueFreeScreenOut()
	{
	}

	public void PathTransition(PathManager.PathTypeEnum pathType)
	{
		// The path parameter is PathPos over PathSpeed, so PathPos 20 at the default speed 10
		// samples at 2.
		GlobalPosition = PathManager.GetPoint(pathType, PathPos / PathSpeed, PathFlag);
	}

	public Tween TweenPlay(NodePath property, Variant finalVal, float duration, Tween.TransitionType trans = Tween.TransitionType.Linear,
		Tween.EaseType ease = Tween.EaseType.InOut)
	{
		Tween tween = GetTree().CreateTween();
		tween.SetTrans(trans).SetEase(ease);
		tween.TweenProperty(this, property, finalVal, duration);
		tween.Play();

		return tween;
	}


	private void OnScreenEntered()
	{
		_isExitCamera = false;
	}

	private void OnScreenExited()
	{
		_isExitCamera = true;
	}

	public enum DeathActionEnum
	{
		DELETE,
		HIDE,
		CONTINUE
	}
}
