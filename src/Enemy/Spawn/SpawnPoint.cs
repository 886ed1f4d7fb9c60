/*
 * Spawns waves of enemies once Start is called. _Ready stores the local positions of child
 * Marker3D nodes. Each physics tick then counts down Delay, and whenever the repeat timer reaches
 * zero it instantiates Amount entities from EntityScene, parents them under the globals' ShipPlane
 * and places them at this node's global position plus a marker offset. After the last wave it
 * emits Signal_SpawnFinished.
 */
using System;
using System.Linq;
using Godot;

namespace bhss.Enemy.Spawn;

[Icon("res://src/enemy/spawn/icon/SpawnPoint_icon.png")]
public partial class SpawnPoint : Sprite3D
{
	/// <summary>
	/// Entities join this group when AddToCheckAlive is set, and it is queried when CheckAlive is
	/// set.
	/// </summary>
	private const string CHECK_ALIVE_GROUP = "check_alive";

	public enum VariationEnum
	{
		A,
		B,
		C
	}

	[Export(PropertyHint.NodePathValidTypes, "PackedScene")]
	public PackedScene EntityScene { get; set; }
	[Export(PropertyHint.Enum)]
	public VariationEnum Variation;
	[Export(PropertyHint.Range, "0,100,1")]
	public int Waves = 1;
	[Export(PropertyHint.Range, "0,100,1")]
	public int Amount = 1;
	[Export(PropertyHint.Range, "0,100,1")]
	public int RepeatWait = 5;
	[Export(PropertyHint.Range, "0,100,1")]
	public int Delay = 0;
	[Export(PropertyHint.None)]
	public bool AddToCheckAlive = false;
	[Export(PropertyHint.None)]
	public bool CheckAlive = false;

	/// <summary>
	/// Local marker positions are copied once in _Ready, so moving a marker later has no effect.
	/// </summary>
	private Godot.Collections.Array<Vector3> _spawnMarkers = new Godot.Collections.Array<Vector3>();
	private int _currentWave;
	private double _timerDelay;
	private double _timerRepeat;
	private bool _isSpawning;
	private bool _isFinished;
	private bhss.Game.Globals _globals;

	[Signal]
	public delegate void Signal_SpawnFinishedEventHandler();

	public override void _Ready()
	{
		_globals = GetNode<bhss.Game.Globals>("/root/autoload_globals");

		// Simpan posisi marker spawn
		foreach (var entity in GetChildren())
		{
			if (entity is Marker3D marker)
			{
				_spawnMarkers.Add(marker.Position);
			}
		}

		_timerDelay = Delay;
		_timerRepeat = RepeatWait;
	}

	public override void _PhysicsProcess(double delta)
	{
		if (!_isSpawning)
		{
			return;
		}

		// Cek group check_alive, jika ada node maka spawning akan berhenti
		// hal ini bisa untuk memastikan spawn point menunggu musuh ronde pertama
		// selesai baru musuh ronde selanjutnya di panggil
		// tentu saja musuh harus di masukkan ke grup check_alive
		if (CheckAlive)
		{
			Godot.Collections.Array<Node> checkAliveEntities = GetTree().GetNodesInGroup(CHECK_ALIVE_GROUP);
			// Spawning stops here, and only a later Start resumes it, with the wave count reset to
			// zero.
			if (checkAliveEntities.Any())
			{
				_isSpawning = false;
				return;
			}
		}

		// delay spawning
		if (_timerDelay > 0)
		{
			_timerDelay -= delta;

			return;
		}

		// Reset zeroes _timerRepeat, so the first wave comes right after the delay; RepeatWait 5
		// and Waves 3 give waves about 0, 5 and 10 seconds later. With Waves 0 nothing spawns and
		// the signal never fires.
		if (_currentWave < Waves && _timerRepeat <= 0d)
		{
			for (var i = 0; i < Amount; i++)
			{
				AbstractEnemyBase entity = EntityScene.Instantiate<AbstractEnemyBase>();
				entity.SpawnPoint = this;
				entity.Variation = Variation;
				// Each component is the sign of the local position, e.g. Position (4, -2, 0) gives
				// (1, -1, 0).
				entity.DeployPosition = new Vector3I(
						Mathf.Sign(Position.X),
						Mathf.Sign(Position.Y),
						Mathf.Sign(Position.Z)
					);

				if (AddToCheckAlive)
				{
					entity.AddToGroup(CHECK_ALIVE_GROUP);
				}

				GD.Print("Spawn entity: " + entity.GetType().Name);

				// Tambahkan ke ShipPlane biar gak ngikutin spawnpoint gerak
				_globals.ShipPlane.AddChild(entity, false, Node.InternalMode.Disabled);

				// Posisi marker/spawn indicator
				Vector3 spawnerPosition = Vector3.Zero;
				if (_spawnMarkers.Count > 0)
				{
					// Entity i uses marker i, and extra entities reuse the last marker, e.g. 3
					// markers and Amount 5 put entities 3 and 4 on marker 2.
					spawnerPosition = _spawnMarkers[Mathf.Clamp(i, 0, _spawnMarkers.Count - 1)];
				}

				entity.GlobalPosition = GlobalPosition + spawnerPosition;
			}


			_timerRepeat = RepeatWait;
			_currentWave++;

			// Selesai spawn wave terakhir
			if (_currentWave == Waves)
			{
				_isSpawning = false;
				_isFinished = true;

				EmitSignal(SignalName.Signal_SpawnFinished);
			}
		}

		_timerRepeat -= delta;
	}

	public void Start()
	{
		if (_isSpawning)
		{
			return;
		}

		Reset();
		_isSpawning = true;
	}

	private void Reset()
	{
		_timerDelay = Delay;
		_timerRepeat = 0d;
		_currentWave = 0;
		_isFinished = false;
	}
}
