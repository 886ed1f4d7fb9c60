/*
 * GatlingGun fires whenever the autoload signals node emits its gatling signal. If the inherited
 * cooldown has run out, it plays every muzzle flash, takes a bullet from the autoload pool at the
 * gun's global position, and restarts the cooldown from RepeatWait for the current level. _Ready
 * must run before Fire, since it fetches both autoloads.
 */
using Godot;
using System;
using Godot.Collections;
using bhss.Game;
using bhss.Ship.Weapon.Bullet;
using bhss.Ship.Weapon.Pooling;

namespace bhss.Ship.Weapon;

public partial class GatlingGun : AbstractBulletSpawner
{

	[Export]
	public Array<AnimatedSprite3D> MuzzleFlashes { get; set; }

	private Signals _signals;
	private BulletPool _bulletPool;


	public override void _Ready()
	{
		// -- Fetch Autoloads -- //
		_signals = GetNode<Signals>("/root/autoload_signals");
		
		// -- Connect Signals -- //
		_signals.Connect(Signals.SignalName.Signal_ShootGatlingGun, new Callable(this, MethodName.Fire));
		
		_bulletPool = GetNode<BulletPool>("/root/autoload_bullet_pool");
	}

	// -- Called from Input -> Signals-- //
	public void Fire()
	{
		var availableBullets = _bulletPool.AvailablePoolSize;
		var maxAmmo = AmmoOnScreen[Level];
		
		if (Timer > 0)
		{
			return;
		}
		
		foreach (var flash in MuzzleFlashes)
		{
			flash.Play("shoot");
		}
		
		_bulletPool.GetPooledBullet(GlobalPosition);
		// At Level 1 with the default RepeatWait, the next shot is blocked for 1 second of physics
		// time.
		Timer = RepeatWait[Level];
	}

}
