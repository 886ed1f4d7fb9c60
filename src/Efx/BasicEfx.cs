/*
 * Effect node exposing its unique-named animation player once the node is ready.
 */
using Godot;

namespace bhss.Efx;

public partial class BasicEfx : Node3D
{
    public AnimationPlayer AnimationPlayer { get; private set; }

    public override void _Ready()
    {
        AnimationPlayer = GetNode<AnimationPlayer>("%animation");
    }
}
