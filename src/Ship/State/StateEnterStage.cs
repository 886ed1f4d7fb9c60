/*
 * Flies the ship along a stage-entry path while spinning its model back to level, then pushes the
 * play state. Entering sets the model's X rotation to 720 degrees and tweens it to 0; each physics
 * tick samples the path by elapsed fraction.
 */
using bhss.Data;
using bhss.FSM;
using bhss.Player.Debug;
using Godot;

namespace bhss.Ship.State
{
    public partial class StateEnterStage : AbstractState<ShipBase>
    {
        private double _timer;
        /// <summary>
        /// Shared by the tween and the path sampling, so the spin and the flight finish together.
        /// </summary>
        private const float TRANSITION_DURATION = 4f;
        private PathManager _pathManager;

        public override void _Ready()
        {
            _pathManager = GetNode<PathManager>("/root/autoload_paths");
        }

        public override void OnEnter()
        {
            GD.Print("StateEnterStage.Enter()");

            ((Player.Debug.Player)Owner).Exhaust.OnStageEnter();

            // 720 degrees is two full turns for the tween to unwind.
            Owner.Model.RotationDegrees = new Vector3(720f, Owner.Model.RotationDegrees.Y, Owner.Model.RotationDegrees.Z);
            Tween tween = GetTree().CreateTween();
            tween.SetTrans(Tween.TransitionType.Back).SetEase(Tween.EaseType.Out);
            tween.TweenProperty(Owner.Model, "rotation_degrees:x", 0, TRANSITION_DURATION).FromCurrent();
            tween.Play();
        }

        public override void OnPhysicsUpdate(double delta)
        {
            _timer += delta;

            // Elapsed time over duration gives path progress, e.g. 2 s of 4 samples 0.5; the last
            // tick can pass 1.
            Owner.Position = _pathManager.GetPoint(PathManager.PathTypeEnum.SHIP_ON_STAGE, (float)(_timer / TRANSITION_DURATION));


            if (_timer >= TRANSITION_DURATION)
            {
                StateMachine.Push(new StatePlay());
            }
        }
    }
}
