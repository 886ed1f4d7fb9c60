using System.Collections.Generic;
using System.Linq;
using bhss.Audio.Enum;
using bhss.Efx;
using bhss.Efx.EnemyEfx.Explosion.Parts;
using bhss.Enemy;
using bhss.Enemy.Weapon.Bullet;
using bhss.Example;
using bhss.Game;
using bhss.Ship;
using bhss.Ship.Weapon.Bullet;
using Godot;

// The start: does the engine's part, then plays about 20 s of the stage at 60 frames a second.
var tree = Startup.Boot();
tree.Root.AddChild(Scenes.Stage((1, "spawn_b"), (4, "spawn_a"), (6, "spawn_c")));

var globals = tree.Root.GetNode<Globals>("autoload_globals");
var stageMusic = ResourceLoader.Load<AudioStream>(Scenes.AudioPath(AudioSfxEnum.BGM_STAGE_1));
// First throws unless some audio player holds this same stream object.
var music = tree.Root.GetNode("autoload_audio").GetChildren().OfType<AudioStreamPlayer>().First(p => p.Stream == stageMusic);
var ship = (ShipBase)globals.Ship;
var fsm = ship.GetNode<ShipStateMachine>("%fsm");
string shipState = fsm.GetCurrentState().GetType().Name;
fsm.Connect(ShipStateMachine.SignalName.Signal_StateChanged, Callable.From<GodotObject>(state => shipState = state.GetType().Name));
// Effects seen so far.
var effects = new HashSet<Node>();
// Scripted key presses: game time, key, pressed.
var script = new (double Time, Key Key, bool Pressed)[] { (4.3, Key.Up, true), (4.5, Key.F, true), (4.9, Key.Up, false) }.ToList();

double time = 0;
int second = 0;
while (time < 20)
{
    // The due presses are copied before removal, since removing from script while the Where still
    // enumerates it would throw; F is never released, so fire_f stays held from 4.5 s to the end.
    foreach (var press in script.Where(p => p.Time <= time).ToList())
    {
        script.Remove(press);
        Input.ParseInputEvent(new InputEventKey { Keycode = press.Key, Pressed = press.Pressed });
    }
    // Game time advances by 1/60 s times the time scale read before the frame, so at scale 0.5 a
    // frame adds 1/120 s.
    time += 1.0 / 60.0 * Engine.TimeScale;
    double timeScale = Engine.TimeScale;
    tree.RunFrame();
    if (Engine.TimeScale != timeScale) GD.Print($"[{time:0.00} s] time scale {Engine.TimeScale:0.##} ({shipState})");
    var plane = globals.ShipPlane.GetChildren();
    // Effects stay in the set after they free themselves, so the printout counts every effect ever
    // seen, each node once.
    effects.UnionWith(plane.Where(n => n is Parts or BasicEfx));
    // second rises by at most one per frame, so a jump past several seconds prints them on the
    // following frames.
    if (time < second + 1) continue;
    second++;
    var enemies = plane.OfType<AbstractEnemyBase>().Select(e => $"{e.Variation}:{e.Hp}");
    // Effects are grouped as explosion for Parts, else by name with the @ parts stripped:
    // @charge_efx@2 trims to charge_efx@2 and splits to charge_efx.
    GD.Print($"[{second,2} s] ship ({ship.Position.X:0.00}, {ship.Position.Y:0.00}) {shipState}"
        + $" | time scale {Engine.TimeScale:0.##} | music {music.VolumeDb:0.0} dB"
        + $" | enemies [{string.Join(" ", enemies)}]"
        + $" | player bullets {plane.SelectMany(n => n.GetChildren()).OfType<Bullet>().Count(b => b.Active)}"
        + $" | enemy bullets {plane.OfType<AbstractBulletBase>().Count()}"
        + $" | effects: {string.Join(" ", effects.GroupBy(e => e is Parts ? "explosion" : e.Name.ToString().Trim('@').Split('@')[0]).Select(g => $"{g.Key} {g.Count()}"))}"
        + $" | bullets vanished {globals.BulletVanishCount}");
}

namespace bhss.Example
{
    /// <summary>What the engine does when the game starts, before the main scene.</summary>
    public static class Startup
    {
        // A fresh engine with the project's resources under their res:// paths, its fire_f action and its
        // five autoloads.
        public static SceneTree Boot()
        {
            var tree = new SceneTree();
            Scenes.Efx("gatling_bullet_efx").TakeOverPath("res://scenes/efx/bullet_efx/gatling_bullet_efx.tscn");
            Scenes.Efx("ship_dmg_explosion_01").TakeOverPath("res://scenes/efx/ship_efx/ship_dmg_explosion_01.tscn");
            Scenes.Efx("ship_dmg_smoke_01").TakeOverPath("res://scenes/efx/ship_efx/ship_dmg_smoke_01.tscn");
            Scenes.PlayerBullet.TakeOverPath(Scenes.PlayerBulletPath);
            // One empty stream per sound id, at the same paths that Scenes.Audio gives the audio
            // data and that the stage music is loaded from.
            foreach (var sfx in System.Enum.GetValues<AudioSfxEnum>())
                new AudioStream().TakeOverPath(Scenes.AudioPath(sfx));

            InputMap.AddAction("fire_f");
            InputMap.ActionAddEvent("fire_f", new InputEventKey { Keycode = Key.F });
            InputMap.ActionAddEvent("fire_f", new InputEventJoypadButton { ButtonIndex = JoyButton.A });

            tree.Root.Child("autoload_globals", new Globals());
            tree.Root.Child("autoload_signals", new Signals());
            tree.Root.Child("autoload_audio", Scenes.Audio());
            tree.Root.Child("autoload_paths", Scenes.Paths());
            tree.Root.Child("autoload_bullet_pool", Scenes.Pool());
            return tree;
        }
    }
}
