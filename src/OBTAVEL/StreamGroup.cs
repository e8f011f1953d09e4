/*
 * Names five stream groups: effects, voice, music, ambient and cutscenes.
 */
namespace OBTAVEL
{
    public enum StreamGroup
    {
        FX,
        VOICE,
        MUSIC,
        AMBIENT,
        CUTSCENES
    }
}
