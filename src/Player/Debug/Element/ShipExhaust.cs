/*
 * Plays the enter_stage animation on the %animation AnimationPlayer; OnStageEnter needs _Ready to
 * have run first.
 */
namespace bhss.Player.Debug.Element;
using Godot;

public partial class ShipExhaust : Node3D
{
    private AnimationPlayer _animPlayer;
    public override void _Ready()
    {
        _animPlayer = GetNode<AnimationPlayer>("%animation");

    }

    public void OnStageEnter() 
    {
        _animPlayer.Play("enter_stage");
    }

}
