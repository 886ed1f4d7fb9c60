/*
 * BulletPool reuses bullet instances instead of creating and freeing them. When the ship plane
 * reports ready, it adds a container node under the global ShipPlane and pre-creates sleeping
 * bullets in it. GetPooledBullet returns the first inactive bullet, or creates one more when all
 * are active, so the pool can grow. PreWarmPool must run before GetPooledBullet, because
 * CreateBullet adds each bullet to the container node.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using bhss.Game;
using bhss.Ship.Weapon.Bullet;
using Array = Godot.Collections.Array;

namespace bhss.Ship.Weapon.Pooling;

public partial class BulletPool : Node
{
	/// <summary>
	/// Only the number of bullets created up front; CreateBullet can add more later.
	/// </summary>
	private const int MAX_POOL_SIZE = 20;
	
	[Export(PropertyHint.File, "*.tscn,")] public string BulletPrefab { get; set; }
	private readonly List<Bullet.Bullet> _bulletPool = new List<Bullet.Bullet>();
	
	/// <summary>
	/// Scans the whole list on every read to count bullets that are not active.
	/// </summary>
	public int AvailablePoolSize { get { return _bulletPool.Count(bullet => !bullet.Active); } }

	private PackedScene _bulletScene;
	private Node3D _bulletPoolNode;
	private Globals _globals;
	private Signals _signals;

	// Fetch resources when the object is ready.
	public override void _Ready()
	{
		_signals = GetNode<Signals>("/root/autoload_signals");
		_globals = GetNode<Globals>("/root/autoload_globals");
		_bulletScene = GD.Load<PackedScene>(BulletPrefab);
	
		// ---- RESOURCE LOADING ---- //
		_signals.Connect(Signals.SignalName.Signal_ShipPlaneReady, new Callable(this, MethodName.PreWarmPool));
	}

	private void PreWarmPool()
	{
		GD.Print("PreWarmPool");
		_bulletPoolNode = new Node3D();
		_globals.ShipPlane.AddChild(_bulletPoolNode);

		for (var i = 0; i < MAX_POOL_SIZE; i++) {
			CreateBullet();
		}
	}
	
	private Bullet.Bullet CreateBullet()
	{
		var bullet = _bulletScene.Instantiate<Bullet.Bullet>();
		// Put to sleep before being listed, so a new bullet starts inactive and can be handed out.
		bullet.Sleep();
		_bulletPool.Add(bullet);
		_bulletPoolNode.AddChild(bullet);
		return bullet;
	}
	
	public Bullet.Bullet GetPooledBullet(Vector3 position)
	{
		// Re-arms a free bullet; a new one is made only when all are in flight.
		var bullet = _bulletPool.FirstOrDefault(b => !b.Active) ?? CreateBullet();
		// Reactivates the bullet at the spawner's position, whether it was reused or just created.
		bullet.Init(position);
		return bullet;
	}

}
