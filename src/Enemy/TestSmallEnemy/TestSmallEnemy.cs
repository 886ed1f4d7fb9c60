/*
 * Chooses the enemy's first state from its spawn variation, then moves it along a fixed path one
 * point per call, using the path flags its states have set.
 */
#region

using System;
using Godot;
using bhss.Enemy.Spawn;
using bhss.Data;
using bhss.Enemy.TestSmallEnemy.State;

#endregion

namespace bhss.Enemy.TestSmallEnemy;

public partial class TestSmallEnemy : AbstractEnemyBase {
  /// <summary>
  /// Index of the next path point to tween to; it starts at 1 and advances after each tween.
  /// </summary>
  private int _pointIndex = 1;

  public override void _Ready() {
    base._Ready();

    switch (Variation) {
      case SpawnPoint.VariationEnum.A:
        Fsm.Push(new StateA());
        break;

      case SpawnPoint.VariationEnum.B:
        Fsm.Push(new StateB());
        break;

      case SpawnPoint.VariationEnum.C:
        Fsm.Push(new StateC());
        break;

      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  public void TweenTranslateToNextPoint() {
    var p = PathManager.GetPointIndex(PathManager.PathTypeEnum.TEST_SMALL_ENEMY, _pointIndex, PathFlag);
    TweenPlay("position", p, 2.0f);

    _pointIndex += 1;
  }
}
