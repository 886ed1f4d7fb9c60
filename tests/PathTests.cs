/*
 * Checks the path manager that boot places at "autoload_paths": its registered curves, sampling by
 * fraction with GetPoint and by point index with GetPointIndex, and the string flags both accept.
 */
using bhss.Data;
using static bhss.Data.PathManager.PathTypeEnum;

namespace bhss.Tests;

public class PathTests
{
    private static PathManager Paths() => Startup.Boot().Root.GetNode<PathManager>("autoload_paths");

    [Fact]
    public void RegistersItsPathsAndSamplesThem()
    {
        var paths = Paths();
        Assert.Equal(5, paths.GetPath(TEST_SMALL_ENEMY).Curve.GetPointCount());
        // Fraction 0.5 of SHIP_ON_STAGE lands on (-4, 0, 0), and index 2 of TEST_SMALL_ENEMY is
        // its point (1, 1, 0).
        Assert.Equal(new Vector3(-4, 0, 0), paths.GetPoint(SHIP_ON_STAGE, 0.5f));
        Assert.Equal(new Vector3(1, 1, 0), paths.GetPointIndex(TEST_SMALL_ENEMY, 2));
    }

    [Fact]
    public void FlagsWrapShiftAndMirrorAndOutOfRangeValuesClamp()
    {
        var paths = Paths();
        // Without flags a fraction of 1.25 gives (-2, 0, 0); with "l" the same fraction gives (-5,
        // 0, 0).
        Assert.Equal(new Vector3(-2, 0, 0), paths.GetPoint(SHIP_ON_STAGE, 1.25f));
        Assert.Equal(new Vector3(-5, 0, 0), paths.GetPoint(SHIP_ON_STAGE, 1.25f, new() { "l" }));
        // Shifted to the first point, then mirrored.
        Assert.Equal(new Vector3(-2, 0, 0), paths.GetPoint(SHIP_ON_STAGE, 0.5f, new() { "r", "x" }));
        // Index 1 of TEST_SMALL_ENEMY gives (-1.5, 0, 0) with "r" and (2, -1, 0) with "y" and "z".
        Assert.Equal(new Vector3(-1.5f, 0, 0), paths.GetPointIndex(TEST_SMALL_ENEMY, 1, new() { "r" }));
        Assert.Equal(new Vector3(2, -1, 0), paths.GetPointIndex(TEST_SMALL_ENEMY, 1, new() { "y", "z" }));
        // Indexes outside the curve clamp: -1 gives the first point (3.5, 1, 0) and 99 the last
        // (-5, 1, 0).
        Assert.Equal(new Vector3(3.5f, 1, 0), paths.GetPointIndex(TEST_SMALL_ENEMY, -1));
        Assert.Equal(new Vector3(-5, 1, 0), paths.GetPointIndex(TEST_SMALL_ENEMY, 99));
    }
}
