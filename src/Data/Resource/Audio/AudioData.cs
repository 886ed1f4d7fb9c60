/*
 * Inspector-editable resource that ties a sound-effect id to an audio file, limited to wav, mp3 or
 * ogg, and a volume value.
 */
using bhss.Audio.Enum;
using Godot;

namespace bhss.Data.Resource.Audio;

[GlobalClass]
public partial class AudioData : Godot.Resource
{
    [ExportCategory("ID")]
    [Export(PropertyHint.Enum)]
    public AudioSfxEnum SfxId { get; set; }

    [ExportCategory("File")]
    [Export(PropertyHint.File, "*.wav,*.mp3,*.ogg")]
    public string DataPath { get; set; } = string.Empty;

    [ExportCategory("Data")]
    [Export(hintString: "")]
    public float Volume { get; set; }
}
