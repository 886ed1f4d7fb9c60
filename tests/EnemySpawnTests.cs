/*
 * Checks enemy damage and death, freeing after leaving the screen, spawn points, the three
 * movement variations and explosion debris on a stage built by World.Stage, advancing time with
 * tree.Run and tree.RunFrame. Enemies are collected afresh each time with World.On, so counts only
 * show nodes still in the tree after frees have taken effect. The last test reads the editor icon
 * files named by IconAttribute from the project folder.
 */
using System.IO;
using System.Reflection;
using bhss.Efx;
using bhss.Efx.EnemyEfx.Explosion.Parts;
using bhss.Enemy;
using bhss.Enemy.Element;
using bhss.Enemy.Spawn;
using bhss.Enemy.Weapon;
using Variation = bhss.Enemy.Spawn.SpawnPoint.VariationEnum;

namespace bhss.Tests;

public class EnemySpawnTests
{
    private static AbstractEnemyBase[] Enemies(Globals globals) => World.On<AbstractEnemyBase>(globals);

    /// <summary>
    /// Positions come from physics and tweens stepped frame by frame, so a 0.05 distance tolerance
    /// is used instead of exact equality.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(expected.DistanceTo(actual) < 0.05f, $"expected {expected}, got {actual}");

    [Fact]
    public void EnemyTakesDamageThenDiesInAnExplosionOfItsColour()
    {
        var (tree, globals) = World.Stage();
        var enemy = World.Enemy(globals, new Vector3(1, 0.5f, 0));
        var at = enemy.GlobalPosition;
        // Damage returns the hp left: the enemy starts at 3, so a hit of 1 leaves 2 and a further
        // hit of 4 leaves -2.
        Assert.Equal(2, enemy.Damage(1));
        Assert.Equal(-2, enemy.Damage(4));
        // The explosion is created only once a frame runs; it sits at the enemy's last position
        // and its splash material takes the enemy's colour (1, 0.5, 0.2).
        tree.RunFrame();
        Assert.False(World.Alive(enemy));
        var explosion = Assert.Single(World.On<Parts>(globals));
        Near(at, explosion.GlobalPosition);
        var material = explosion.GetNode<GpuParticles3D>("%splash").DrawPass1.SurfaceGetMaterial(0);
        Assert.Equal(new Color(1f, 0.5f, 0.2f), ((StandardMaterial3D)material).AlbedoColor);
    }

    [Fact]
    public void HideAndContinueKeepTheEnemyAndItDiesOnlyOnce()
    {
        var (tree, globals) = World.Stage();
        foreach (var action in new[] { AbstractEnemyBase.DeathActionEnum.HIDE, AbstractEnemyBase.DeathActionEnum.CONTINUE })
        {
            var enemy = World.Enemy(globals, new Vector3(1, 0, 0));
            enemy.DeathAction = action;
            enemy.Damage(4);
            // After a hit of 4 takes hp from 3 to -1 the enemy is dead, and a further hit leaves
            // hp at -1 instead of lowering it.
            Assert.Equal(-1, enemy.Damage(1));
            tree.RunFrame();
            // With HIDE or CONTINUE the dead enemy stays in the tree after the frame runs.
            Assert.True(World.Alive(enemy));
        }
        // Hp at exactly zero is dead too: a later hit explodes nothing.
        var zero = World.Enemy(globals, new Vector3(1, 0, 0));
        zero.DeathAction = AbstractEnemyBase.DeathActionEnum.HIDE;
        zero.Damage(3);
        Assert.Equal(0, zero.Damage(1));
        // Three explosions in all, one for each dead enemy (HIDE, CONTINUE and the zero-hp one)
        // and none from the hits after death.
        Assert.Equal(3, World.On<Parts>(globals).Length);
    }

    [Fact]
    public void EnemyThatLeftTheScreenIsFreedUnlessItCameBack()
    {
        var (tree, globals) = World.Stage();
        var gone = World.Enemy(globals, new Vector3(2.5f, 0, 0));
        var back = World.Enemy(globals, new Vector3(2.5f, 0, 0));
        // Variation C holds still once its two-second entry is over.
        tree.Run(2.1);
        // Both are moved off screen to x 10, but only the flagged one is freed.
        gone.QueueFreeScreenOut = true;
        gone.Position = back.Position = new Vector3(10, 0, 0);
        tree.Run(0.05);
        Assert.False(World.Alive(gone));
        // "back" returns on screen before its flag is set, and setting the flag while it is on
        // screen does not free it.
        back.Position = new Vector3(2.5f, 0, 0);
        tree.Run(0.05);
        back.QueueFreeScreenOut = true;
        tree.Run(0.05);
        Assert.True(World.Alive(back));
    }

    [Fact]
    public void SpawnPointSendsItsWavesThenFinishes()
    {
        var (tree, globals) = World.Stage();
        // spawn_b sits in the stage's ship plane; its first enemy appears after one frame with
        // variation B, deploy position (1, -1, 0) and a link back to this spawn point.
        var spawn = globals.ShipPlane.GetNode<SpawnPoint>("spawn_b");
        int finished = 0;
        spawn.Connect(SpawnPoint.SignalName.Signal_SpawnFinished, Callable.From(() => finished++));
        spawn.Start();
        tree.RunFrame();
        var first = Assert.Single(Enemies(globals));
        Assert.Equal((Variation.B, new Vector3I(1, -1, 0)), (first.Variation, first.DeployPosition));
        Assert.Same(spawn, first.SpawnPoint);
        // By 3.1 s the second enemy is out and Signal_SpawnFinished has fired once; three more
        // seconds add no enemy.
        tree.Run(3.1);
        Assert.Equal(2, Enemies(globals).Length);
        Assert.Equal(1, finished);
        tree.Run(3);
        Assert.Equal(2, Enemies(globals).Length);
    }

    [Fact]
    public void SpawnWaitsItsDelayAndCheckAliveHoldsTheNextSpawnPoint()
    {
        var (tree, globals) = World.Stage();
        // With Delay 1 nothing spawns by 0.9 s and both enemies are out by 1.1 s; AddToCheckAlive
        // puts each of them in the "check_alive" group.
        var delayed = Scenes.Spawner("delayed", new Vector3(2, 0, 0), Variation.C, amount: 2);
        delayed.Delay = 1;
        delayed.AddToCheckAlive = true;
        globals.ShipPlane.AddChild(delayed);
        delayed.Start();
        tree.Run(0.9);
        Assert.Empty(Enemies(globals));
        tree.Run(0.2);
        Assert.Equal(2, tree.GetNodesInGroup("check_alive").Count);

        var waiting = Scenes.Spawner("waiting", new Vector3(2, 0, 0), Variation.C);
        // A CheckAlive spawner that finds living enemies in that group spawns nothing, so the
        // count stays at two.
        waiting.CheckAlive = true;
        globals.ShipPlane.AddChild(waiting);
        waiting.Start();
        tree.Run(0.5);
        Assert.Equal(2, Enemies(globals).Length);
        // It stopped, so it spawns nothing once the group is gone.
        foreach (var enemy in Enemies(globals)) enemy.QueueFree();
        tree.Run(0.5);
        Assert.Empty(Enemies(globals));
    }

    [Fact]
    public void VariationAStepsToTheNextPathPoints()
    {
        var (tree, globals) = World.Stage();
        // Variation A plays animation "A" and steps along the path points: x goes from 3.5 to 2 in
        // about 2 s, then to 1 after 2 more, each enemy keeping its own y.
        var up = World.Enemy(globals, new Vector3(3.5f, 1, 0), Variation.A);
        var down = World.Enemy(globals, new Vector3(3.5f, -1, 0), Variation.A);
        Assert.Equal("A", (string)up.State.CurrentAnimation);
        tree.Run(2.02);
        Near(new Vector3(2, 1, 0), up.Position);
        Near(new Vector3(2, -1, 0), down.Position);
        tree.Run(2);
        Near(new Vector3(1, 1, 0), up.Position);
    }

    [Fact]
    public void VariationBTravelsThePathAtSpeedTwentyMirroredBelowZero()
    {
        var (tree, globals) = World.Stage();
        var up = World.Enemy(globals, new Vector3(3.5f, 1, 0), Variation.B);
        var down = World.Enemy(globals, new Vector3(3.5f, -1, 0), Variation.B);
        tree.Run(1);
        // One second is 1/20 of the 8.5-unit path.
        Near(new Vector3(3.5f - 8.5f / 20, 1, 0), up.GlobalPosition);
        // The enemy below zero follows the same path mirrored in y and keeps y -1.
        Near(new Vector3(3.5f - 8.5f / 20, -1, 0), down.GlobalPosition);
    }

    [Fact]
    public void VariationCTweensInFiresAndLeavesTheScreen()
    {
        var (tree, globals) = World.Stage();
        ((bhss.Ship.ShipBase)globals.Ship).IsInvincible = true;
        var right = World.Enemy(globals, new Vector3(3.5f, 1, 0));
        var left = World.Enemy(globals, new Vector3(-3.5f, -1, 0));
        int fired = 0;
        right.Weapons[0].Connect(EnemyWeaponBase.SignalName.Signal_FiringFinished, Callable.From(() => fired++));
        // The left one is turned half round.
        Near(new Vector3(-1, 0, 0), left.Transform.Basis.X);
        // The two-second entry tween moves each enemy one unit inward and half a unit toward y 0:
        // (3.5, 1) to (2.5, 0.5) and (-3.5, -1) to (-2.5, -0.5).
        tree.Run(2.1);
        Near(new Vector3(2.5f, 0.5f, 0), right.Position);
        Near(new Vector3(-2.5f, -0.5f, 0), left.Position);
        tree.Run(1.5);
        // The first weapon has finished its firing within 1.5 s of the entry ending.
        Assert.Equal(1, fired);
        tree.Run(6);
        // Six seconds later the enemy has set QueueFreeScreenOut itself but is still in the tree;
        // it is freed within another 1.5 s.
        Assert.True(right.QueueFreeScreenOut && World.Alive(right));
        tree.Run(1.5);
        Assert.False(World.Alive(right));
    }

    [Fact]
    public void DebrisAwakesOnTopAndIsFreedSoonAfterAContact()
    {
        var tree = Startup.Boot();
        var holder = tree.Root.Child("holder", new Node3D { Position = new Vector3(1, 0, 0) });
        // The part collides only with the obstacle layer and uses a one-shot timer child as its
        // ExplosionTimer; the rock sits at global x 2.
        var part = new RigidPart { Position = new Vector3(1, 0, 0), CollisionMask = Scenes.Bit(Globals.Layer.OBSTACLE) };
        part.ExplosionTimer = part.Child("timer", new Timer { OneShot = true });
        part.Sphere(0.2f);
        holder.AddChild(part);
        tree.Root.Child("rock", new StaticBody3D { Position = new Vector3(2, 0, 0), CollisionLayer = Scenes.Bit(Globals.Layer.OBSTACLE) }).Sphere(0.2f);
        tree.Run(0.1);
        // While asleep the part reports no hit.
        Assert.False(part.IsHit);
        part.Awake();
        holder.Position = new Vector3(5, 0, 0);
        // After Awake the part keeps its global (2, 0, 0), holder (1, 0, 0) plus local (1, 0, 0),
        // and no longer follows the holder to x 5.
        Near(new Vector3(2, 0, 0), part.GlobalPosition);
        tree.Run(0.45);
        // Within 0.45 s it touches the rock and sets IsHit; within another 1.1 s it is freed.
        Assert.True(part.IsHit && World.Alive(part));
        tree.Run(1.1);
        Assert.False(World.Alive(part));
    }

    [Fact]
    public void EditorIconsStandWhereTheirAttributesName()
    {
        var root = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "bhss.csproj"))) root = Path.GetDirectoryName(root);
        foreach (var type in new[] { typeof(SpawnPoint), typeof(EnemyWeaponBase) })
        {
            var png = File.ReadAllBytes(Path.Combine(root, type.GetCustomAttribute<IconAttribute>().Path["res://".Length..]));
            // By the PNG format, byte 1 is the 'P' of the file signature and byte 19 is the low
            // byte of the big-endian image width in the IHDR chunk.
            Assert.Equal((byte)'P', png[1]);
            Assert.Equal(16, png[19]);
        }
    }
}
