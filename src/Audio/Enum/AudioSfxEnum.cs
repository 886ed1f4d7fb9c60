/*
 * Identifies each managed track: menu, two stage themes and game-over music.
 */
namespace bhss.Audio.Enum;

public enum AudioSfxEnum
{
    BGM_MENU,
    BGM_STAGE_1,
    BGM_STAGE_2,
    BGM_GAME_OVER
}
