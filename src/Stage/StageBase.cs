/*
 * Moves the ship-plane node along StagePath over MovingTime seconds. On ready it registers that
 * node in Globals, fades in the stage music and then signals that the plane is ready. Spawn starts
 * a SpawnPoint found by its node path.
 */
using Godot;
using bhss.Audio.Enum;
using bhss.Audio.Management;
using bhss.Enemy.Spawn;
using bhss.Game;

namespace bhss.Stage;

public partial class StageBase : Node3D
{
    private Globals _globals;
    private AudioManager _audioManager;
    [Export] public float MovingTime = 60;
    [Export] public Path3D StagePath;

    private double _timer;
    private Signals _signals;

    public override void _Ready()
    {
        _signals = GetNode<Signals>("/root/autoload_signals");
        _globals = GetNode<Globals>("/root/autoload_globals");
        _globals.ShipPlane = GetNode<Node3D>("%ship_plane");
        _audioManager = GetNode<AudioManager>("/root/autoload_audio");
        _audioManager.FadeInToVolume(AudioSfxEnum.BGM_STAGE_1, -5.0f);

        // The signal is emitted only after Globals.ShipPlane is set, so listeners can use it.
        _signals.EmitSignal(Signals.SignalName.Signal_ShipPlaneReady);
    }


    public void Spawn(NodePath path)
    {
        var spawn = GetNodeOrNull<SpawnPoint>(path);
        if (spawn == null)
        {
            GD.PrintErr($"SpawnPoint {path} is null");
            return;
        }

        spawn.Start();
    }

    public override void _Process(double delta)
    {
        _timer += delta;
        // This gives progress from 0 to 1. At 30 s of a 60 s MovingTime it is 0.5, and after
        // MovingTime the clamp in GetPoint holds the plane at the path's end.
        var point = GetPoint((float)(_timer / MovingTime));
        // The axes are remapped so the plane's X axis points along the path's forward (-Z), Y
        // stays the same and Z takes the sample's X.
        var basis = new Basis(
            -point.Basis.Z,
            point.Basis.Y,
            point.Basis.X
        );
        var t = _globals.ShipPlane.Transform;
        t.Basis = basis;
        t.Origin = point.Origin;
        _globals.ShipPlane.Transform = t;
    }

    private Transform3D GetPoint(float offset)
    {
        offset = Mathf.Clamp(offset, 0.0f, 1.0f);
        Curve3D curve3d = StagePath.Curve;
        float distance = curve3d.GetBakedLength();
        // The fraction is turned into a distance along the baked curve before sampling.
        return curve3d.SampleBakedWithRotation(distance * offset);
    }
}
