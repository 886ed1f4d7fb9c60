/*
 * Exercises the audio manager that boot places at "autoload_audio": playing, stopping and bus
 * routing of registered sounds, 3D players, fades driven by running the tree forward, and the
 * reverb bus with its two levels. Each test boots a fresh tree and reads the underlying stream
 * players through GetPlayer, so the assertions check what the manager does to those players rather
 * than its own bookkeeping.
 */
using bhss.Audio.Enum;
using bhss.Audio.Management;

namespace bhss.Tests;

public class AudioTests
{
    /// <summary>
    /// Looks the manager up by node name instead of constructing one, so the tests see the sounds
    /// it registered at boot.
    /// </summary>
    private static AudioManager Audio(SceneTree tree) => tree.Root.GetNode<AudioManager>("autoload_audio");

    [Fact]
    public void PlaysStopsAndRoutesRegisteredSounds()
    {
        var audio = Audio(Startup.Boot());
        // -3 dB is the menu music's registered volume; the fade test later expects this same value
        // back after a fade out.
        Assert.Equal(-3f, audio.GetPlayer(AudioSfxEnum.BGM_MENU).VolumeDb);
        audio.Play(AudioSfxEnum.BGM_MENU, reverb: true);
        Assert.True(audio.IsPlaying(AudioSfxEnum.BGM_MENU));
        Assert.Equal("reverb", (string)audio.GetPlayer(AudioSfxEnum.BGM_MENU).Bus);
        // A Play call without reverb routes the player back to "Master", so the bus is set again
        // on every call rather than kept from the previous one.
        audio.Play(AudioSfxEnum.BGM_MENU);
        Assert.Equal("Master", (string)audio.GetPlayer(AudioSfxEnum.BGM_MENU).Bus);
        // Stopping the menu music must leave this stage-2 music running; only StopAllAudio ends
        // it.
        audio.PlayRandom(AudioSfxEnum.BGM_STAGE_2);
        audio.Stop(AudioSfxEnum.BGM_MENU);
        Assert.False(audio.IsPlaying(AudioSfxEnum.BGM_MENU));
        Assert.True(audio.IsPlaying(AudioSfxEnum.BGM_STAGE_2));
        audio.StopAllAudio();
        Assert.False(audio.IsPlaying(AudioSfxEnum.BGM_STAGE_2));

        // The first 3D player registered for an id is kept.
        var player3d = new AudioStreamPlayer3D { Stream = new AudioStream() };
        audio.AddPlayer3dPlayer(AudioSfxEnum.BGM_MENU, player3d);
        audio.AddPlayer3dPlayer(AudioSfxEnum.BGM_MENU, new AudioStreamPlayer3D { Stream = new AudioStream() });
        // Play3d and Stop3d act on the kept player, which the test sees through player3d.Playing.
        audio.Play3d(AudioSfxEnum.BGM_MENU);
        Assert.True(player3d.Playing);
        audio.Stop3d(AudioSfxEnum.BGM_MENU);
        Assert.False(player3d.Playing);
    }

    [Fact]
    public void PlayAndFadesIgnoreAnUnknownIdButStopDoesNot()
    {
        // A fresh AudioManager added under a new name has no registered sounds: Play and FadeIn
        // return quietly for the missing id, while Stop throws KeyNotFoundException.
        var empty = Startup.Boot().Root.Child("empty_audio", new AudioManager());
        empty.Play(AudioSfxEnum.BGM_MENU);
        empty.FadeIn(AudioSfxEnum.BGM_MENU);
        Assert.Throws<KeyNotFoundException>(() => empty.Stop(AudioSfxEnum.BGM_MENU));
    }

    [Fact]
    public void FadesInOverTwoSecondsAndFadeOutStopsAndRestoresTheVolume()
    {
        var tree = Startup.Boot();
        var audio = Audio(tree);
        var music = audio.GetPlayer(AudioSfxEnum.BGM_STAGE_1);
        // The fade starts at -80 dB; after 1 s the volume lies between the ends, and a little past
        // 2 s it sits at the -5 dB target with the player still playing.
        audio.FadeInToVolume(AudioSfxEnum.BGM_STAGE_1, -5f);
        Assert.Equal(-80f, music.VolumeDb);
        tree.Run(1);
        Assert.InRange(music.VolumeDb, -79f, -6f);
        tree.Run(1.05);
        Assert.Equal(-5f, music.VolumeDb);
        Assert.True(music.Playing);

        var sound = audio.GetPlayer(AudioSfxEnum.BGM_MENU);
        audio.Play(AudioSfxEnum.BGM_MENU);
        // Fading out from -3 dB: at 1 s it is below -4 dB and still playing, and just past 2 s it
        // has stopped with the volume reset to the registered -3 dB.
        audio.FadeOut(AudioSfxEnum.BGM_MENU);
        tree.Run(1);
        Assert.True(sound.VolumeDb < -4f && sound.Playing);
        tree.Run(1.05);
        Assert.False(sound.Playing);
        Assert.Equal(-3f, sound.VolumeDb);
    }

    [Fact]
    public void FadeInTakesTheFadeInDuration()
    {
        var tree = Startup.Boot();
        var audio = Audio(tree);
        // Set writes the private field by name; with 0.5 s the fade reaches 0 dB by 0.55 s, so
        // FadeIn without a target ends at 0 dB and uses this field.
        audio.Set("_fadeInDuration", 0.5f);
        audio.FadeIn(AudioSfxEnum.BGM_MENU);
        tree.Run(0.55);
        Assert.Equal(0f, audio.GetPlayer(AudioSfxEnum.BGM_MENU).VolumeDb);
    }

    [Fact]
    public void AddsTheReverbBusAndSwitchesItsLevel()
    {
        Startup.Boot();
        int bus = AudioServer.GetBusIndex("reverb");
        // The reverb bus is appended as the last bus, with a delay effect in slot 0 and the reverb
        // in slot 1.
        Assert.Equal(AudioServer.BusCount - 1, bus);
        Assert.IsType<AudioEffectDelay>(AudioServer.GetBusEffect(bus, 0));
        var reverb = Assert.IsType<AudioEffectReverb>(AudioServer.GetBusEffect(bus, 1));
        Assert.Equal((0.02f, 1f, 0.03f), (reverb.RoomSize, reverb.Damping, reverb.Wet));
        // Both setters are static and touch only room size and wet on that reverb: 0.2 and 0.3 for
        // high, back to 0.02 and 0.03 for low.
        AudioManager.SetHighReverb();
        Assert.Equal((0.2f, 0.3f), (reverb.RoomSize, reverb.Wet));
        AudioManager.SetLowReverb();
        Assert.Equal((0.02f, 0.03f), (reverb.RoomSize, reverb.Wet));
    }
}
