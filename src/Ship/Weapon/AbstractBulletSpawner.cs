/*
 * Holds per-level weapon tuning arrays and a shared cooldown timer that counts down each physics
 * tick; subclasses index the arrays by Level, which starts at 1 and rises by one per AddLevel
 * call.
 */
using Godot;
using System;
using Godot.Collections;

namespace bhss.Ship.Weapon;

public abstract partial class AbstractBulletSpawner : Node3D
{
	[Export] public PackedScene[] Shot;
	protected double Timer;

	[Export] public float[] RepeatWait = new[] { 1f, 1f, 1f, 1f, 1f };
	[Export] public int[] AmmoOnScreen = new[] { 10, 10, 10, 10, 10 };
	[Export] public int Ammo = -1;
	[Export] public int MaxLevel = 4;
	protected int Level { get; private set; } = 1;

	public override void _PhysicsProcess(double delta)
	{
		// Floored at zero, so a subclass can treat Timer greater than zero as "still cooling
		// down".
		Timer = Math.Max(Timer - delta, 0);
	}

	public void AddLevel()
	{
		// With MaxLevel 4, a call at level 4 leaves Level at 4.
		Level = Mathf.Clamp(Level + 1, 0, MaxLevel);
	}

}
