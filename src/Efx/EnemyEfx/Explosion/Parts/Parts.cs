/*
 * Explosion fragment that gives its sprite a random Z rotation and tints the splash particles'
 * first material. The color comes from the exported Color, or later from SetColor.
 */
using Godot;

namespace bhss.Efx.EnemyEfx.Explosion.Parts;

public partial class Parts : Node3D
{
    [Export(PropertyHint.ColorNoAlpha)] public Color Color { get; set; } = Colors.White;

    private Sprite3D _sprite;
    private GpuParticles3D _splash;

    public override void _Ready()
    {
        _sprite = GetNode<Sprite3D>("%sprite");
        _splash = GetNode<GpuParticles3D>("%splash");

        _sprite.RotateZ(GD.RandRange(0, 360));
        SetMaterialColor(Color);
    }

    public void SetColor(Color color)
    {
        // Only valid after _Ready, which is where _splash is fetched.
        SetMaterialColor(color);
    }

    private void SetMaterialColor(Color color)
    {
        _splash.DrawPass1.SurfaceGetMaterial(0).Set(BaseMaterial3D.PropertyName.AlbedoColor, color);
    }
}
