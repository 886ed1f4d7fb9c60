/*
 * Builds in code the node trees the game's scenes would hold. Child and Sphere name and attach
 * nodes, Anim and Animations make animation players whose keys are method calls, and Build runs
 * setup steps on a node in order; shared pieces are PackedScene values made from builder lambdas.
 * The collision layers pair up: player bullets' enemy_area masks the enemy layer, enemy weapons'
 * area masks the stage-area layer, and enemy bullets mask the player, shield-barrier and obstacle
 * layers. Stage assembles all of these into one tree.
 */
using bhss.Audio.Enum;
using bhss.Audio.Management;
using bhss.Data;
using bhss.Data.Resource.Audio;
using bhss.Efx;
using bhss.Efx.EnemyEfx.Explosion.Parts;
using bhss.Enemy;
using bhss.Enemy.Spawn;
using bhss.Enemy.TestSmallEnemy;
using bhss.Enemy.Weapon;
using bhss.Enemy.Weapon.Bullet;
using bhss.Game;
using bhss.Player.Debug.Element;
using bhss.Ship;
using bhss.Ship.Weapon;
using bhss.Ship.Weapon.Bullet;
using bhss.Ship.Weapon.Pooling;
using bhss.Stage;
using Godot;
using GArray = Godot.Collections.Array;

namespace bhss.Example;

/// <summary>
/// The node trees that the game's scenes would hold, built from src/'s classes, with the names src/ looks up
/// and the exported fields set as a scene would set them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Shared by Boot, which registers PlayerBullet at this path, and by Pool, whose prefab is this
    /// path rather than the scene.
    /// </summary>
    public const string PlayerBulletPath = "res://scenes/bullet/gatling_bullet.tscn";

    // Collision layers beside Globals.Layer's.
    public const int ENEMY_LAYER = 4;
    public const int STAGE_AREA_LAYER = 5;
    public const int PLAYER_BULLET_LAYER = 6;
    public const int ENEMY_BULLET_LAYER = 7;

    private static readonly Variant[] NoArgs = System.Array.Empty<Variant>();

    public static string AudioPath(AudioSfxEnum sfx) => $"res://audio/{sfx.ToString().ToLowerInvariant()}.ogg";

    /// <summary>
    /// Layers count from 1, so layer 4 maps to 1 &lt;&lt; 3 = 8 and layer 5 to 16.
    /// </summary>
    public static uint Bit(int layer) => 1u << (layer - 1);

    public static uint Bit(Globals.Layer layer) => Bit((int)layer);

    /// <summary>
    /// Names the node before adding it and returns it as its own type, so calls chain, as with
    /// Sphere on a new Area3D.
    /// </summary>
    public static T Child<T>(this Node parent, string name, T node) where T : Node
    {
        node.Name = name;
        parent.AddChild(node);
        return node;
    }

    public static CollisionShape3D Sphere(this Node parent, float radius, string name = "shape") =>
        parent.Child(name, new CollisionShape3D { Shape = new SphereShape3D { Radius = radius } });

    /// <summary>
    /// All keys go on one method track; each is a dictionary of method name and argument array, the
    /// form method keys take in Godot.
    /// </summary>
    public static Animation Anim(float length, params (double Time, string Method, Variant[] Args)[] keys)
    {
        var animation = new Animation { Length = length };
        int track = animation.AddTrack(Animation.TrackType.Method);
        foreach (var (time, method, args) in keys)
        {
            var key = new Godot.Collections.Dictionary { ["method"] = method, ["args"] = Variant.From(new GArray(args)) };
            animation.TrackInsertKey(track, time, Variant.From(key));
        }
        return animation;
    }

    /// <summary>
    /// The library is added under the empty name, so animations keep their plain names; an empty
    /// autoplay leaves the player stopped until something plays it.
    /// </summary>
    public static AnimationPlayer Animations(string autoplay, params (string Name, Animation Animation)[] animations)
    {
        var library = new AnimationLibrary();
        foreach (var (name, animation) in animations) library.AddAnimation(name, animation);
        var player = new AnimationPlayer { Autoplay = autoplay };
        player.AddAnimationLibrary("", library);
        return player;
    }

    // BasicEfx with a "default" animation; a one-shot effect frees itself at its end.
    public static PackedScene Efx(string name, bool oneShot = true) => new(() =>
    {
        var efx = new BasicEfx { Name = name };
        // The lasting kind has a 0.1 s animation with no keys, so nothing in it frees the effect.
        var animation = oneShot ? Anim(0.5f, (0.5, "queue_free", NoArgs)) : Anim(0.1f);
        efx.Child("animation", Animations("default", ("default", animation)));
        return efx;
    });

    public static PathData Path(PathManager.PathTypeEnum type, params Vector3[] points)
    {
        var curve = new Curve3D();
        foreach (var point in points) curve.AddPoint(point);
        // The node is named after the type in lower case, so SHIP_ON_STAGE becomes ship_on_stage.
        return new PathData { Name = type.ToString().ToLowerInvariant(), PathType = type, Curve = curve };
    }

    /// <summary>
    /// The ship path runs along x from -6 to -2; the small-enemy path starts at spawn_a's position
    /// (3.5, 1, 0) and runs left to x = -5.
    /// </summary>
    public static PathManager Paths() => Build(new PathManager(),
        p => p.AddChild(Path(PathManager.PathTypeEnum.SHIP_ON_STAGE, new(-6, 0, 0), new(-2, 0, 0))),
        p => p.AddChild(Path(PathManager.PathTypeEnum.TEST_SMALL_ENEMY,
            new(3.5f, 1, 0), new(2, 1, 0), new(1, 1, 0), new(0, 1, 0), new(-5, 1, 0))));

    public static AudioManager Audio()
    {
        var audio = new AudioManager();
        var data = new Godot.Collections.Array<AudioData>();
        foreach (var sfx in System.Enum.GetValues<AudioSfxEnum>())
            data.Add(new AudioData { SfxId = sfx, DataPath = AudioPath(sfx), Volume = -3f });
        // Written by property name through Set rather than through a C# member; every sound gets
        // -3 dB.
        audio.Set("_audioData", Variant.From(data));
        return audio;
    }

    public static BulletPool Pool() => new() { BulletPrefab = PlayerBulletPath };

    public static readonly PackedScene Explosion = new(() => Build(new Parts { Name = "explosion" },
        p => p.Child("sprite", new Sprite3D()),
        p => p.Child("splash", new GpuParticles3D { DrawPass1 = new QuadMesh { Material = new StandardMaterial3D() } }),
        p => p.Child("animation", Animations("default", ("default", Anim(1f, (1.0, "queue_free", NoArgs)))))));

    public static readonly PackedScene PlayerBullet = new(() =>
    {
        // The bullet body itself has no layer or mask; hits on enemies come only from enemy_area,
        // on layer 6 masking layer 4, where SmallEnemy sits.
        var bullet = new Bullet { Name = "bullet", CollisionLayer = 0, CollisionMask = 0 };
        bullet.CollisionShape = bullet.Sphere(0.05f);
        bullet.MeshInstance = bullet.Child("mesh", new MeshInstance3D());
        bullet.EnemyAreaCollider = bullet.Child("enemy_area", new Area3D { CollisionLayer = Bit(PLAYER_BULLET_LAYER), CollisionMask = Bit(ENEMY_LAYER) });
        bullet.EnemyCollisionShape = bullet.EnemyAreaCollider.Sphere(0.1f);
        bullet.VisibleOnScreen = bullet.Child("notifier", new VisibleOnScreenNotifier3D());
        return bullet;
    });

    /// <summary>
    /// Layer 7, masking the player, shield-barrier and obstacle layers, with player_hit_efx and
    /// obstacle_hit_efx as its two vanish effects.
    /// </summary>
    public static readonly PackedScene EnemyBullet = new(() => Build(new AimShipBasic
        {
            Name = "enemy_bullet",
            CollisionLayer = Bit(ENEMY_BULLET_LAYER),
            CollisionMask = Bit(Globals.Layer.PLAYER) | Bit(Globals.Layer.SHIELD_BARRIER) | Bit(Globals.Layer.OBSTACLE),
            VanishEfxPlayer = Efx("player_hit_efx"),
            VanishEfxObstacle = Efx("obstacle_hit_efx")
        },
        b => b.Sphere(0.08f),
        b => b.Child("notifier", new VisibleOnScreenNotifier3D())));

    /// <summary>
    /// Its area has no layer and masks only STAGE_AREA_LAYER, so among these scenes only Stage's
    /// stage_area sphere can overlap it.
    /// </summary>
    public static EnemyWeaponBase Weapon() => Build(new EnemyWeaponBase
        {
            BulletScene = EnemyBullet,
            BulletChargeEfx = Efx("charge_efx"),
            BulletMuzzleFlashEfx = Efx("muzzle_efx", oneShot: false),
            BulletBehavior = EnemyWeaponBase.BulletBehaviorEnum.STRAIGHT,
            BaseDirectionType = EnemyWeaponBase.BaseDirectionTypeEnum.AIM_SHIP_UPDATE_EACH_FIRE,
            Delay = 1,
            RepeatWait = 1,
            NWay = 3,
            NWayRotation = 20,
            Waves = 1
        },
        w => w.Child("area", new Area3D { CollisionLayer = 0, CollisionMask = Bit(STAGE_AREA_LAYER) }).Sphere(0.1f));

    public static readonly PackedScene SmallEnemy = new(() =>
    {
        var enemy = new TestSmallEnemy
        {
            Name = "small_enemy",
            Hp = 3,
            Score = 100,
            DeathAction = AbstractEnemyBase.DeathActionEnum.DELETE,
            ExplosionColor = new Color(1f, 0.5f, 0.2f),
            ExplosionScene = Explosion,
            CollisionLayer = Bit(ENEMY_LAYER),
            CollisionMask = 0
        };
        enemy.Sphere(0.25f);
        enemy.Fsm = enemy.Child("fsm", new EnemyStateMachine());
        enemy.ScreenNotifier = enemy.Child("notifier", new VisibleOnScreenNotifier3D());
        const string next = "TweenTranslateToNextPoint";
        // With no autoplay, neither animation starts on its own; A's keys call
        // TweenTranslateToNextPoint on the enemy, the player's parent, at 0, 2 and 4 s.
        enemy.State = enemy.Child("animation", Animations("",
            ("A", Anim(6f, (0, next, NoArgs), (2, next, NoArgs), (4, next, NoArgs))),
            ("B", Anim(1f))));
        enemy.Child("weapon_mount", new Node3D()).AddChild(Weapon());
        return enemy;
    });

    /// <summary>
    /// Every spawn point makes SmallEnemy with a RepeatWait of 3; waves and amount default to 1.
    /// </summary>
    public static SpawnPoint Spawner(string name, Vector3 position, SpawnPoint.VariationEnum variation, int waves = 1, int amount = 1) =>
        new() { Name = name, Position = position, EntityScene = SmallEnemy, Variation = variation, Waves = waves, Amount = amount, RepeatWait = 3 };

    public static Player.Debug.Player PlayerShip()
    {
        var player = new Player.Debug.Player
        {
            Name = "player",
            CollisionLayer = Bit(Globals.Layer.PLAYER),
            CollisionMask = 0
        };
        player.Sphere(0.2f);
        player.Child("fsm", new ShipStateMachine());
        player.Child("model", new Node3D());
        player.Child("efx_tmp", new Node3D());
        player.Child("ship_exhaust", new ShipExhaust()).Child("animation", Animations("", ("enter_stage", Anim(4f))));
        // MuzzleFlashes starts empty here so the two sprites below can be added both as children
        // of the gun and as entries of that array.
        var gun = player.Child("gatling_gun", new GatlingGun
        {
            Position = new Vector3(0.3f, 0, 0),
            RepeatWait = new[] { 0.25f, 0.2f, 0.15f, 0.1f, 0.08f },
            MuzzleFlashes = new Godot.Collections.Array<AnimatedSprite3D>()
        });
        gun.MuzzleFlashes.Add(gun.Child("muzzle_flash_top", new AnimatedSprite3D { Position = new Vector3(0, 0.1f, 0) }));
        gun.MuzzleFlashes.Add(gun.Child("muzzle_flash_bottom", new AnimatedSprite3D { Position = new Vector3(0, -0.1f, 0) }));
        return player;
    }

    // The stage: its path, and the ship plane with the camera, the stage area, the player and the spawn
    // points; the timeline animation calls Spawn for each spawn point.
    public static StageBase Stage(params (double Time, string SpawnPoint)[] timeline)
    {
        var stage = new StageBase { Name = "stage", MovingTime = 60 };
        var curve = new Curve3D();
        curve.AddPoint(Vector3.Zero);
        curve.AddPoint(new Vector3(10, 0, 0));
        stage.StagePath = stage.Child("stage_path", new Path3D { Curve = curve });
        var plane = stage.Child("ship_plane", new Node3D());
        plane.Child("camera", new Camera3D { Position = new Vector3(0, 0, 10), Size = 3.6f });
        // A sphere of radius 3.2 round the plane's origin on STAGE_AREA_LAYER, with no mask, which
        // the enemy weapons' areas detect.
        plane.Child("stage_area", new Area3D { CollisionLayer = Bit(STAGE_AREA_LAYER), CollisionMask = 0 }).Sphere(3.2f);
        plane.AddChild(PlayerShip());
        // spawn_a sits at the start of the small-enemy path; spawn_b and spawn_c share (3.5, -1,
        // 0), and spawn_b has two waves.
        plane.AddChild(Spawner("spawn_a", new Vector3(3.5f, 1, 0), SpawnPoint.VariationEnum.A));
        plane.AddChild(Spawner("spawn_b", new Vector3(3.5f, -1, 0), SpawnPoint.VariationEnum.B, waves: 2));
        plane.AddChild(Spawner("spawn_c", new Vector3(3.5f, -1, 0), SpawnPoint.VariationEnum.C));
        // Each timeline entry becomes a Spawn key whose argument is the spawn point's path from
        // the stage, so (1, "spawn_b") calls Spawn with ship_plane/spawn_b at 1 s.
        var keys = System.Array.ConvertAll(timeline, t => (t.Time, "Spawn", new Variant[] { new NodePath("ship_plane/" + t.SpawnPoint) }));
        // The 60 s timeline autoplays; keys later than the 20 s the program runs are never
        // reached.
        stage.Child("timeline", Animations("timeline", ("timeline", Anim(60f, keys))));
        return stage;
    }

    /// <summary>
    /// Runs each step on the node in order and returns it, so initializers and child building fit
    /// in one expression.
    /// </summary>
    private static T Build<T>(T node, params System.Action<T>[] parts) where T : Node
    {
        foreach (var part in parts) part(node);
        return node;
    }
}
