/*
 * Checks player bullets from the gatling gun and its bullet pool, enemy weapons and their waves
 * and spreads, and enemy bullets hitting the ship, obstacles, shields and the screen edge. Player
 * bullets live under the ship plane's children and are counted by their Active flag, since
 * sleeping ones stay in the tree; enemy bullets are found with World.On. Helpers build enemy
 * weapons and bullets under the ship plane with the test's own settings.
 */
using bhss.Efx;
using bhss.Enemy.Weapon;
using bhss.Enemy.Weapon.Bullet;
using bhss.Ship.State;
using bhss.Ship;
using bhss.Ship.Weapon;
using bhss.Ship.Weapon.Bullet;
using bhss.Ship.Weapon.Pooling;
using Behavior = bhss.Enemy.Weapon.EnemyWeaponBase.BulletBehaviorEnum;

namespace bhss.Tests;

public class WeaponBulletTests
{
    /// <summary>
    /// Player bullets sit two levels below the ship plane, which is where the pool's prewarmed
    /// bullets are found.
    /// </summary>
    private static Bullet[] PlayerBullets(Globals globals) =>
        globals.ShipPlane.GetChildren().SelectMany(n => n.GetChildren()).OfType<Bullet>().ToArray();

    private static int Active(Globals globals) => PlayerBullets(globals).Count(b => b.Active);

    private static BulletPool Pool(SceneTree tree) => tree.Root.GetNode<BulletPool>("autoload_bullet_pool");

    private static EnemyWeaponBase Weapon(Globals globals, Vector3 position)
    {
        var weapon = globals.ShipPlane.Child("weapon", Scenes.Weapon());
        weapon.Position = position;
        weapon.BaseDirectionType = EnemyWeaponBase.BaseDirectionTypeEnum.RAY_CAST;
        return weapon;
    }

    private static AimShipBasic Shoot(Globals globals, Vector3 position, Behavior behavior, Vector3 direction = default)
    {
        var bullet = globals.ShipPlane.Child("enemy_bullet", Scenes.EnemyBullet.Instantiate<AimShipBasic>());
        bullet.Position = position;
        bullet.Behavior = behavior;
        bullet.Direction = direction;
        return bullet;
    }

    /// <summary>
    /// Rounds each bullet's direction y to three places and sorts, so a spread compares the same
    /// whatever order the bullets were made in.
    /// </summary>
    private static double[] Spread(Globals globals) =>
        World.On<AbstractBulletBase>(globals).Select(b => System.Math.Round(b.Direction.Y, 3)).Order().ToArray();

    [Fact]
    public void FireKeyShootsPooledBulletsFromTheGun()
    {
        var (tree, globals) = World.Stage();
        tree.Run(4.1);
        var gun = globals.Ship.GetNode<GatlingGun>("gatling_gun");
        World.Press(Key.F);
        // One key press fires one bullet from the gun's position and plays every muzzle flash.
        var bullet = Assert.Single(PlayerBullets(globals), b => b.Active);
        Assert.True(bullet.GlobalPosition.DistanceTo(gun.GlobalPosition) < 0.001f);
        Assert.All(gun.MuzzleFlashes, flash => Assert.True(flash.IsPlaying()));
        // Held, it fires again each time the 0.2 s wait of level 1 runs out.
        tree.Run(0.9);
        // About 0.9 / 0.2 = 4.5 shots follow the first, so 4 or 5 bullets are active depending on
        // frame timing, and none has reached its 1 s sleep yet.
        Assert.InRange(Active(globals), 4, 5);
    }

    [Fact]
    public void GunWaitsItsLevelsCooldownAndTheLevelStopsAtMax()
    {
        var (tree, globals) = World.Stage();
        tree.Run(4.1);
        var gun = globals.Ship.GetNode<GatlingGun>("gatling_gun");
        gun.Fire();
        gun.Fire();
        // The second Fire comes inside the cooldown and adds nothing.
        Assert.Equal(1, Active(globals));
        for (int i = 0; i < 10; i++) gun.AddLevel();
        tree.Run(0.25);
        gun.Fire();
        tree.Run(0.1);
        gun.Fire();
        // After ten AddLevel calls a shot 0.1 s after the previous one is allowed, so the top
        // level's wait is no longer than that.
        Assert.Equal(3, Active(globals));
    }

    [Fact]
    public void PoolPrewarmsTwentySleepingBulletsAndReArmsFreeOnes()
    {
        var (tree, globals) = World.Stage();
        var pool = Pool(tree);
        var bullets = PlayerBullets(globals);
        // Twenty bullets exist before any shot, all sleeping and all counted as available.
        Assert.Equal(20, bullets.Length);
        Assert.Equal(20, pool.AvailablePoolSize);
        Assert.All(bullets, b => Assert.True(b.Sleeping));
        var first = pool.GetPooledBullet(Vector3.Zero);
        Assert.Contains(first, bullets);
        Assert.Equal(19, pool.AvailablePoolSize);
        first.Sleep();
        // Sleep returns a bullet to the pool, and the next request hands back that same bullet.
        Assert.Same(first, pool.GetPooledBullet(Vector3.Zero));
        for (int i = 0; i < 20; i++) pool.GetPooledBullet(Vector3.Zero);
        // With 19 left in the pool, 20 more requests use them up and make one new bullet: 21 in
        // all.
        Assert.Equal(21, PlayerBullets(globals).Length);
    }

    [Fact]
    public void PlayerBulletsFlyAlongXSleepAndHitEnemies()
    {
        var (tree, globals) = World.Stage();
        var pool = Pool(tree);
        var bullet = pool.GetPooledBullet(new Vector3(-3.1f, -1.5f, 0));
        tree.Run(0.5);
        // From -3.1 to -0.1 in 0.5 s is 6 units a second along x.
        Assert.Equal(-0.1f, bullet.Position.X, 0.01f);
        // It sleeps after 1 s, still on screen.
        tree.Run(0.53);
        Assert.False(bullet.Active);
        var edge = pool.GetPooledBullet(new Vector3(3, -1.5f, 0));
        tree.Run(0.2);
        // A bullet started at x 3 sleeps within 0.2 s, before its 1 s life ends.
        Assert.False(edge.Active);

        var enemy = World.Enemy(globals, new Vector3(2.5f, 0.5f, 0));
        enemy.Hp = 2;
        // The start point goes through the plane's global transform so the shot begins one unit
        // behind the enemy in plane space.
        var shot = pool.GetPooledBullet(globals.ShipPlane.GlobalTransform * new Vector3(1.5f, 0.5f, 0));
        tree.Run(0.3);
        Assert.Equal(1, enemy.Hp);
        Assert.False(shot.Active);
        // The hit takes hp from 2 to 1, puts the shot to sleep and leaves one gatling_bullet_efx.
        Assert.Single(World.On<BasicEfx>(globals), e => e.Name == "gatling_bullet_efx");
    }

    [Fact]
    public void WeaponFiresItsWavesInsideTheStageAreaThenFinishes()
    {
        var (tree, globals) = World.Stage();
        var weapon = Weapon(globals, new Vector3(2, 0, 0));
        weapon.Waves = 2;
        weapon.SpeedAccelWave = 0.05f;
        int finished = 0;
        weapon.Connect(EnemyWeaponBase.SignalName.Signal_FiringFinished, Callable.From(() => finished++));
        weapon.Fire();
        // Fire shows the charge effect at once, while the first bullets appear only between 0.9 s
        // and 1.1 s.
        Assert.Contains(weapon.GetChildren(), n => n.Name == "charge_efx");
        tree.Run(0.9);
        Assert.Empty(World.On<AbstractBulletBase>(globals));
        tree.Run(0.2);
        Assert.Equal(new[] { 0.05f, 0.05f, 0.05f }, World.On<AbstractBulletBase>(globals).Select(b => b.Speed));
        Assert.True(weapon.GetNode<AnimationPlayer>("muzzle_efx/animation").IsPlaying());
        tree.Run(1);
        // Each wave adds SpeedAccelWave: the first three bullets move at 0.05, the next three at
        // 0.1, and the finished signal fires once.
        Assert.Equal(3, World.On<AbstractBulletBase>(globals).Count(b => b.Speed == 0.1f));
        Assert.Equal(1, finished);
    }

    [Fact]
    public void NWaySpreadsOddAndEvenWavesTurnAndOnlyTheStageAreaFires()
    {
        var (tree, globals) = World.Stage();
        tree.Run(3);
        var weapon = Weapon(globals, new Vector3(2, 0, 0));
        weapon.Delay = 0;
        weapon.NWay = 3;
        weapon.NWayRotation = 30;
        weapon.Fire();
        tree.Run(0.05);
        // Three ways 30 degrees apart give direction y values of sin(-30°), 0 and sin(30°): -0.5,
        // 0 and 0.5.
        Assert.Equal(new[] { -0.5, 0, 0.5 }, Spread(globals));
        // An even spread leaves the centre empty: ±15°.
        foreach (var b in World.On<AbstractBulletBase>(globals)) b.Free();
        weapon.NWay = 2;
        weapon.Fire();
        tree.Run(0.05);
        // sin(15°) rounds to 0.259.
        Assert.Equal(new[] { -0.259, 0.259 }, Spread(globals));

        // Wave 2 turns by -90°; unparented bullets start at the weapon in ship-plane space.
        foreach (var b in World.On<AbstractBulletBase>(globals)) b.Free();
        weapon.NWay = 1;
        weapon.Waves = 2;
        weapon.BaseDirRotationWave = 90;
        weapon.ParentPosition = false;
        weapon.Fire();
        tree.Run(1.2);
        var turned = World.On<AbstractBulletBase>(globals).MaxBy(b => b.Direction.Y);
        Assert.True(turned.Direction.DistanceTo(Vector3.Up) < 0.001f);
        // With ParentPosition off, the bullet's position is the weapon's x 2 in ship-plane space.
        Assert.Equal(2f, turned.Position.X, 0.001f);

        // Stopped, or outside the stage area, a weapon fires nothing.
        foreach (var b in World.On<AbstractBulletBase>(globals)) b.Free();
        weapon.Fire();
        weapon.Stop();
        Weapon(globals, new Vector3(10, 0, 0)).Fire();
        tree.Run(1.5);
        Assert.Empty(World.On<AbstractBulletBase>(globals));

        // Keep-first aims the first wave at the ship and keeps that heading when the ship moves.
        var aimed = Weapon(globals, new Vector3(2, 1, 0));
        aimed.BaseDirectionType = EnemyWeaponBase.BaseDirectionTypeEnum.AIM_SHIP_KEEP_FIRST;
        aimed.NWay = 1;
        aimed.Waves = 2;
        aimed.Fire();
        tree.Run(1.05);
        var first = Assert.Single(World.On<AbstractBulletBase>(globals)).Direction;
        // From (2, 1, 0) to the ship at (-2, 0, 0) the heading is (-4, -1, 0) normalized.
        Assert.True(first.DistanceTo(new Vector3(-4, -1, 0).Normalized()) < 0.001f);
        globals.Ship.Position = new Vector3(-2, 1, 0);
        tree.Run(1.1);
        // After the ship moves, the second wave still uses the first heading, so two bullets share
        // it.
        Assert.Equal(2, World.On<AbstractBulletBase>(globals).Count(b => b.Direction.DistanceTo(first) < 0.001f));
    }

    [Fact]
    public void EnemyBulletsAimAtTheShipAndHitIt()
    {
        var (tree, globals) = World.Stage();
        tree.Run(4.1);
        var bullet = Shoot(globals, Vector3.Zero, Behavior.AIM_SHIP);
        bullet.Speed = 0.05f;
        tree.Run(0.05);
        // Aimed from the origin at the ship on the x axis, the direction is (-1, 0, 0).
        Assert.Equal(-1f, bullet.Direction.X, 0.001f);
        tree.Run(1);
        Assert.False(World.Alive(bullet));
        // Within a second the bullet is freed, the ship is in StateDamage and one player_hit_efx
        // is left.
        Assert.IsType<StateDamage>(globals.Ship.GetNode<ShipStateMachine>("%fsm").GetCurrentState());
        Assert.Single(World.On<BasicEfx>(globals), e => e.Name == "player_hit_efx");
    }

    [Fact]
    public void ObstaclesShieldsAndTheScreenEdgeRemoveEnemyBullets()
    {
        var (tree, globals) = World.Stage();
        tree.Run(6);
        var plane = globals.ShipPlane;
        plane.Child("rock", new StaticBody3D { Position = new Vector3(0, -1, 0), CollisionLayer = Scenes.Bit(Globals.Layer.OBSTACLE) }).Sphere(0.3f);
        plane.Child("shield", new Area3D { Position = new Vector3(0, 1, 0), CollisionLayer = Scenes.Bit(Globals.Layer.SHIELD_BARRIER) }).Sphere(0.3f);
        var right = new Vector3(1, 0, 0);
        var toRock = Shoot(globals, new Vector3(0, -1, 0), Behavior.STRAIGHT, right);
        var toShield = Shoot(globals, new Vector3(0, 1, 0), Behavior.STRAIGHT, right);
        var slow = Shoot(globals, new Vector3(3, 0, 0), Behavior.STRAIGHT_SLOWDOWN, right);
        tree.RunFrame();
        // One frame is enough for STRAIGHT_SLOWDOWN to lower this bullet's speed.
        Assert.Equal(0.02275f, slow.Speed, 0.00001f);
        Assert.False(World.Alive(toRock) || World.Alive(toShield));
        Assert.Equal(1, globals.BulletVanishCount);
        // The effects land where the bullets were.
        var effects = World.On<BasicEfx>(globals).Where(e => e.Name.ToString().Contains("obstacle_hit_efx")).OrderBy(e => e.Position.Y).ToArray();
        Assert.Equal(2, effects.Length);
        Assert.True(effects[0].Position.DistanceTo(new Vector3(0, -1, 0)) < 0.05f);
        Assert.True(effects[1].Position.DistanceTo(new Vector3(0, 1, 0)) < 0.05f);
        tree.Run(1);
        // The slowing bullet from x 3 is gone within a second, at the screen edge.
        Assert.False(World.Alive(slow));
    }
}
