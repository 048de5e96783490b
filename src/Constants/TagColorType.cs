/*
 * Tag colors numbered implicitly from 0, so Blue is the default value.
 */
namespace telvolia.Constants
{
    public enum TagColorType
    {
        Blue,

        Green,

        Yellow,

        Red,

        Purple,

        Pink,

        Cyan,

        Orange,

        Gray
    }
}
