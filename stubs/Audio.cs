// Stand-in for the Godot engine: audio buses with their effects, streams and players. No sound is output.
using System.Collections.Generic;

namespace Godot;

public partial class AudioEffect : Resource
{
}

public partial class AudioEffectDelay : AudioEffect
{
    public float Tap1DelayMs { get; set; } = 250f;
    public float Tap1LevelDb { get; set; } = -6f;
    public float Tap2DelayMs { get; set; } = 500f;
    public float Tap2LevelDb { get; set; } = -12f;
}

public partial class AudioEffectReverb : AudioEffect
{
    public float RoomSize { get; set; } = 0.8f;
    public float Damping { get; set; } = 0.5f;
    public float Wet { get; set; } = 0.5f;
}

public static class AudioServer
{
    private static readonly List<(string Name, List<AudioEffect> Effects)> _buses = new() { ("Master", new()) };

    public static int BusCount => _buses.Count;

    internal static void Reset()
    {
        _buses.Clear();
        _buses.Add(("Master", new()));
    }

    public static void AddBus(int atPosition = -1) =>
        _buses.Insert(atPosition < 0 || atPosition > _buses.Count ? _buses.Count : atPosition, ("New Bus", new()));

    public static void SetBusName(int busIdx, string name) => _buses[busIdx] = (name, _buses[busIdx].Effects);

    public static int GetBusIndex(StringName busName) => _buses.FindIndex(b => b.Name == busName);

    /// <summary>
    /// atPosition is ignored here and the effect is always appended; Godot inserts it at that
    /// position unless it is -1.
    /// </summary>
    public static void AddBusEffect(int busIdx, AudioEffect effect, int atPosition = -1) => _buses[busIdx].Effects.Add(effect);

    public static AudioEffect GetBusEffect(int busIdx, int effectIdx) => _buses[busIdx].Effects[effectIdx];
}

public partial class AudioStream : Resource
{
}

public partial class AudioStreamPlayer : Node
{
    public AudioStream Stream { get; set; }
    public float VolumeDb { get; set; }
    public StringName Bus { get; set; } = "Master";
    public bool Playing { get; private set; }

    /// <summary>
    /// fromPosition is ignored and no playback position is kept.
    /// </summary>
    public void Play(float fromPosition = 0f) => Playing = Stream != null;

    public void Stop() => Playing = false;
}

public partial class AudioStreamPlayer3D : Node3D
{
    public AudioStream Stream { get; set; }
    public bool Playing { get; private set; }

    public void Play(float fromPosition = 0f) => Playing = Stream != null;

    public void Stop() => Playing = false;
}
