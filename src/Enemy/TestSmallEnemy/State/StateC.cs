/*
 * Enemy state that scripts a timed entry, shot and exit with tweens, branching on the sign of
 * DeployPosition.X. OnEnter tweens the enemy in: the positive-X branch moves it toward x 2.5,
 * while the other branch turns it half a turn, mirrors x, sets z to -1 and tweens it toward x -2.5
 * and z 0. OnPhysicsUpdate counts elapsed time and triggers each scripted action at its
 * whole-second mark.
 */
using Godot;

namespace bhss.Enemy.TestSmallEnemy.State;

public partial class StateC : FSM.AbstractState<AbstractEnemyBase>
{
	private double _timer;
	/// <summary>
	/// Starting at -1 lets second 0 count as newly reached.
	/// </summary>
	private int _lastCheckedSecond = -1;

	public override void OnEnter()
	{
		if (Owner.DeployPosition.X > 0)
		{
			Owner.TweenPlay(
				property: "position:x",
				finalVal: 2.5f,
				duration: 2,
				trans: Tween.TransitionType.Back,
				ease: Tween.EaseType.Out
			);

			Owner.TweenPlay(
				property: "position:y",
				finalVal: 0.5f * Owner.DeployPosition.Y,
				duration: 2,
				trans: Tween.TransitionType.Back,
				ease: Tween.EaseType.Out
			);
		}
		else
		{
			// A half turn; RotateY takes radians.
			Owner.RotateY(Mathf.Pi);

			Owner.Position = new Vector3(Owner.Position.X * -1f, Owner.Position.Y, -1f);
			Owner.TweenPlay(
				property: "position:x",
				finalVal: -2.5f,
				duration: 2,
				trans: Tween.TransitionType.Linear,
				ease: Tween.EaseType.Out
			);

			Owner.TweenPlay(
				property: "position:y",
				finalVal: 0.5f * Owner.DeployPosition.Y,
				duration: 2,
				trans: Tween.TransitionType.Linear,
				ease: Tween.EaseType.Out
			);

			Owner.TweenPlay(
				property: "position:z",
				finalVal: 0f,
				duration: 2,
				trans: Tween.TransitionType.Linear,
				ease: Tween.EaseType.Out
			);
		}
	}

	public override void OnPhysicsUpdate(double delta)
	{
		_timer += delta;

		// Elapsed time is floored to whole seconds, e.g. 2.3 seconds gives 2.
		int currentSecond = Mathf.FloorToInt(_timer);
		// In both branches, QueueFreeScreenOut is set at second 9.
		if (currentSecond == 9 && _lastCheckedSecond != 9)
		{
			Owner.QueueFreeScreenOut = true;
		}

		if (Owner.DeployPosition.X > 0)
		{
			switch (currentSecond)
			{
				case 2:
					if (_lastCheckedSecond != 2)
					{
						Owner.Weapons[0]?.Fire();
					}
					break;
				case 7:
					if (_lastCheckedSecond != 7)
					{
						Owner.TweenPlay("position:x", -5.5f, 3.5f, Tween.TransitionType.Back, Tween.EaseType.In);
						Owner.TweenPlay("position:y", Owner.DeployPosition.Y, 2f, Tween.TransitionType.Linear, Tween.EaseType.In);
					}
					break;
			}
		}
		else
		{
			switch (currentSecond)
			{
				case 7:
					if (_lastCheckedSecond != 7)
					{
						Owner.Weapons[0]?.Fire();
					}
					break;
				case 8:
					if (_lastCheckedSecond != 8)
					{
						Owner.TweenPlay(
							property: "position:x",
							finalVal: -1.7f,
							duration: 2,
							trans: Tween.TransitionType.Linear,
							ease: Tween.EaseType.In
						);

						// The Y target is a scaled, flipped deploy Y, e.g. Y 1 gives -3.5.
						Owner.TweenPlay(
							property: "position:y",
							finalVal: Owner.DeployPosition.Y * -3.5f,
							duration: 5,
							trans: Tween.TransitionType.Linear,
							ease: Tween.EaseType.In
						);
					}
					break;
			}
		}

		// Remembering the last second makes each case run only on the first frame of its second,
		// not on every frame within it.
		_lastCheckedSecond = currentSecond;
	}
}
