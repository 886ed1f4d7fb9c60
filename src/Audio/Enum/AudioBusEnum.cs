/*
 * Names four audio buses, numbered 0 to 3 in declaration order.
 */
namespace bhss.Audio.Enum;

public enum AudioBusEnum
{
    MASTER,
    MUSIC,
    SOUND,
    REVERB
}
