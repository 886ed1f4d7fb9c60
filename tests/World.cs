global using System.Collections.Generic;
global using System.Linq;
global using bhss.Example;
global using bhss.Game;
global using Godot;
global using Xunit;
using bhss.Enemy.Spawn;
using bhss.Enemy.TestSmallEnemy;

// The engine stand-in holds process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bhss.Tests;

/// <summary>Boots the game as the example does, and runs its frames.</summary>
public static class World
{
    public static (SceneTree Tree, Globals Globals) Stage()
    {
        var tree = Startup.Boot();
        tree.Root.AddChild(Scenes.Stage());
        return (tree, tree.Root.GetNode<Globals>("autoload_globals"));
    }

    public static void Run(this SceneTree tree, double seconds)
    {
        for (int i = 0; i < System.Math.Round(seconds * 60); i++) tree.RunFrame();
    }

    public static void Press(Key key, bool pressed = true) => Input.ParseInputEvent(new InputEventKey { Keycode = key, Pressed = pressed });

    public static T[] On<T>(Globals globals) => globals.ShipPlane.GetChildren().OfType<T>().ToArray();

    public static bool Alive(GodotObject node) => GodotObject.IsInstanceValid(node);

    // A small enemy put on the ship plane as a spawn point puts it.
    public static TestSmallEnemy Enemy(Globals globals, Vector3 position, SpawnPoint.VariationEnum variation = SpawnPoint.VariationEnum.C)
    {
        var enemy = Scenes.SmallEnemy.Instantiate<TestSmallEnemy>();
        enemy.Variation = variation;
        enemy.DeployPosition = new Vector3I(Mathf.Sign(position.X), Mathf.Sign(position.Y), 0);
        globals.ShipPlane.AddChild(enemy);
        enemy.Position = position;
        return enemy;
    }
}
