using Godot;

var tree = new SceneTree();
tree.RunFrame();
GD.Print("frame run");
