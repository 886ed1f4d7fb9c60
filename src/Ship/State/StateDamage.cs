/*
 * Plays a ship's destruction sequence: on entry it flags the owner destroyed, spawns explosion and
 * smoke effects and drops the engine time scale to near-frozen slow motion. Each physics tick then
 * drifts and tumbles the ship, and tracks whole unscaled seconds so that time speeds up to half at
 * second 2 and returns to normal at second 3.
 */
using bhss.FSM;
using Godot;

namespace bhss.Ship.State;
public partial class StateDamage : AbstractState<ShipBase>
{
    private double _timer = 0.0;
    private int _lastCheckedSecond = -1;
    private PackedScene _explosion = ResourceLoader.Load<PackedScene>("res://scenes/efx/ship_efx/ship_dmg_explosion_01.tscn");
    private PackedScene _smoke = ResourceLoader.Load<PackedScene>("res://scenes/efx/ship_efx/ship_dmg_smoke_01.tscn");

    public override void OnEnter()
    {
        Owner.IsDestroyed = true;

        Owner.EfxTmp.AddChild(_explosion.Instantiate());
        Owner.EfxTmp.AddChild(_smoke.Instantiate());
        // Slow motion starts here; OnExit is what puts the scale back to 1.
        Engine.TimeScale = .01;
    }

    public override void OnPhysicsUpdate(double delta)
    {
        float timeScale = (float)Engine.TimeScale;
        // Dividing by the scale undoes the engine's scaling of delta, so the timer counts real
        // seconds; at scale .01 a scaled delta of .00016 adds about .016.
        _timer += delta / timeScale;

        int currentSecond = Mathf.FloorToInt(_timer);

        // Drift and spin are scaled by timeScale, so they crawl during slow motion and speed up
        // once the scale rises.
        Owner.Position += Owner.Transform.Basis * (new Vector3(.01f, -.02f, 0) * timeScale);
        Owner.Model.RotateX(.05f * timeScale);
        Owner.Model.RotateY(.01f * timeScale);

        switch (currentSecond)
        {
            case 2:
                // Guards against re-applying the change on every tick within the same second.
                if (_lastCheckedSecond != 2)
                {
                    Engine.TimeScale = .5f;
                }
                break;
            case 3:
                if (_lastCheckedSecond != 3)
                {
                    OnExit();
                }
                break;
        }

        _lastCheckedSecond = currentSecond;
    }

    public override void OnExit()
    {
        Engine.TimeScale = 1.0f;
    }
}
