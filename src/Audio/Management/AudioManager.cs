/*
 * Loads one 2D player per exported AudioData entry at startup, keyed by its AudioSfxEnum id, and
 * appends a "reverb" bus that holds a delay effect and then a reverb effect. Play, Stop and the
 * fade methods look players up by id, and Play routes each one to Master or to the reverb bus.
 * Scene-owned 3D players are registered from outside and can only be played or stopped.
 * SetHighReverb and SetLowReverb need the reverb bus to still be the last bus.
 */
using Godot;
using bhss.Data.Resource.Audio;
using bhss.Audio.Enum;
using System;
using System.Collections.Generic;

namespace bhss.Audio.Management;

public partial class AudioManager : Node
{
    /// <summary>
    /// Set in the editor. When it is null, no 2D players are created.
    /// </summary>
    [Export] 
    private Godot.Collections.Array<AudioData> _audioData;
    
    private float _fadeInDuration = 2.0f;
    private float _fadeOutDuration = 2.0f;
    /// <summary>
    /// Add rejects duplicate keys, so each AudioData entry needs its own SfxId.
    /// </summary>
    private Godot.Collections.Dictionary<AudioSfxEnum, AudioStreamPlayer> _audioPlayers = new Godot.Collections.Dictionary<AudioSfxEnum, AudioStreamPlayer>();
    /// <summary>
    /// TryAdd keeps the first player registered for an id and ignores later ones.
    /// </summary>
    private Godot.Collections.Dictionary<AudioSfxEnum, AudioStreamPlayer3D> _audioPlayers3d = new Godot.Collections.Dictionary<AudioSfxEnum, AudioStreamPlayer3D>();
    
    private RandomNumberGenerator _random = new RandomNumberGenerator();
    private const string MASTER_BUS = "Master";

    public override void _Ready()
    {
        _random.Randomize();
        
        // Always lets playback continue while the scene tree is paused.
        ProcessMode = ProcessModeEnum.Always;

        ConfigureAudioChannels();
        
        InitializeData();
    }

    public void InitializeData()
    {
        if(_audioData == null)
        {
            return;
        }
        
        foreach (var x in _audioData)
        {
            RegisterAudioFile(x);
        }
    }
    
    public void RegisterAudioFile(AudioData audioFile)
    {
        // A repeated SfxId fails inside AddPlayer, before the print runs.
        AddPlayer(audioFile.SfxId, audioFile.DataPath, audioFile.Volume);
        GD.Print("Added sfx: " + audioFile.DataPath);
    }

    /// <summary>
    /// The new bus goes at index BusCount. With only Master present (count 1), the reverb bus
    /// becomes index 1. The delay is effect 0 and the reverb is effect 1.
    /// </summary>
    private static void ConfigureAudioChannels()
    {
        var delay = new AudioEffectDelay
        {
            Tap1DelayMs = 150f,
            Tap1LevelDb = -20f,
            Tap2DelayMs = 300f,
            Tap2LevelDb = -25f
        };

        //Reverb
        var reverb = new AudioEffectReverb
        {
            RoomSize = 0.02f,
            Damping = 1f,
            Wet = 0.03f
        };

        // Get the count of available buses
        int busIndex = AudioServer.BusCount;

        //Add the reverb bus
        AudioServer.AddBus(busIndex);
        //Unique reverb bus name
        AudioServer.SetBusName(busIndex, "reverb");
        //Delay
        AudioServer.AddBusEffect(busIndex, delay);
        //Reverb
        AudioServer.AddBusEffect(busIndex, reverb);
    }
    public static void SetHighReverb()
    {
        // Effect 1 of the last bus is assumed to be the reverb added in ConfigureAudioChannels.
        // Any other effect there makes the cast fail.
        AudioEffectReverb reverb = 
            (AudioEffectReverb)AudioServer.GetBusEffect(AudioServer.BusCount - 1, 1);
        
        // Room size and wet level are ten times the low setting.
        reverb.RoomSize = 0.2f;
        reverb.Damping = 1f;
        reverb.Wet = 0.3f;
    }

    public static void SetLowReverb()
    {
        AudioEffectReverb reverb = 
            (AudioEffectReverb)AudioServer.GetBusEffect(AudioServer.BusCount - 1, 1);
        
        // Matches the values set in ConfigureAudioChannels.
        reverb.RoomSize = 0.02f;
        reverb.Damping = 1f;
        reverb.Wet = 0.03f;
    }
    
    public void PlayRandom(params AudioSfxEnum[] sounds)
    {
        // RandiRange includes both ends, so three sounds yield index 0, 1 or 2.
        Play(sounds[_random.RandiRange(0, sounds.Length -1)]);
    }

    public void AddPlayer3dPlayer(AudioSfxEnum sfxId, AudioStreamPlayer3D player)
    {
        _audioPlayers3d.TryAdd(sfxId, player);
    }
    
    private void AddPlayer(AudioSfxEnum sfxId, string audioFile, float volumeDb)
    {
        // The player's bus is chosen later, on each Play call.
        var audioStreamPlayer = new AudioStreamPlayer
        {
            Stream = ResourceLoader.Load<AudioStream>(audioFile),
            VolumeDb = volumeDb,
        };

        _audioPlayers.Add(sfxId, audioStreamPlayer);
        
        // The player joins the scene tree as a child of this node.
        AddChild(audioStreamPlayer);
    }

    public void StopAllAudio()
    {
        foreach (var e in _audioPlayers.Values)
        {
            e.Stop();
        }

        foreach (var e in _audioPlayers3d.Values)
        {
            e.Stop();
        }
    }

    public void Play3d(AudioSfxEnum sfxId)
    {
        // The lookups in Play3d, Stop3d, GetPlayer, IsPlaying and Stop need a registered id. Only
        // Play and Fade check first.
        _audioPlayers3d[sfxId].Play();
    }
    
    public void Stop3d(AudioSfxEnum sfxId)
    {
        _audioPlayers3d[sfxId].Stop();
    }
    
    public AudioStreamPlayer GetPlayer(AudioSfxEnum sfxId)
    {
        return _audioPlayers[sfxId];
    }
    
    public bool IsPlaying(AudioSfxEnum sfxId)
    {
        return _audioPlayers[sfxId].Playing;
    }
    
    public void Play(AudioSfxEnum sfxId, bool reverb = false)
    {
        // An unknown id is ignored.
        if (!_audioPlayers.TryGetValue(sfxId, out var audioPlayer)) return;

        // The bus is set on every call, so a reverb choice does not carry over to later plays.
        audioPlayer.Bus = !reverb ? MASTER_BUS : "reverb";
        
        _audioPlayers[sfxId].Play();
    }
    
    public void Stop(AudioSfxEnum sfxId)
    {
        _audioPlayers[sfxId].Stop();
    }
    
    public void FadeIn(AudioSfxEnum sfxId)
    {
        // The target is 0 dB.
        Fade(sfxId, false, 0f);
    }
    
    public void FadeInToVolume(AudioSfxEnum sfxId, float volumeDb)
    {
        Fade(sfxId, false, volumeDb);
    }
    
    public void FadeOut(AudioSfxEnum sfxId)
    {
        Fade(sfxId, true, 0f);
    }

    /// <summary>
    /// Callers don't wait for this. It returns at the await, and the code after it runs when the
    /// tween ends.
    /// </summary>
    private async void Fade(AudioSfxEnum sfxId, bool fadeOut, float volumeDb)
    {
        if (!_audioPlayers.ContainsKey(sfxId))
        {
            return;
        }
        
        Tween tween = CreateTween();
        
        tween.SetEase(Tween.EaseType.In);
        tween.SetTrans(Tween.TransitionType.Sine);
        // The tween keeps running while the tree is paused.
        tween.SetPauseMode(Tween.TweenPauseMode.Process);
    
        AudioStreamPlayer player = _audioPlayers[sfxId];
        // Saved so that a fade-out can restore the volume after stopping.
        float initialDb = player.VolumeDb;

        if (fadeOut)
        {
            // Fade out
            tween.TweenProperty(player, "volume_db", -80, _fadeOutDuration);
        }
        else
        {
            // Fade in
            if (!player.Playing)
            {
                // A track that is already playing ramps from its current volume instead.
                player.VolumeDb = -80;
            }

            tween.TweenProperty(player, "volume_db", volumeDb, _fadeInDuration);
        
            // Play starts the stream again from its beginning, even when it is already playing.
            player.Play();
        }

        // Wait for fade to complete
        await ToSignal(tween, Tween.SignalName.Finished);
    
        if (fadeOut)
        {
            // Stop only after a fade-out is complete
            player.Stop();
            // For example, a track at -6 dB fades to -80, stops, then returns to -6 so its next
            // Play can be heard.
            player.VolumeDb = initialDb;
        }
        
    }
}
