/*
 * Seven numbered tags, 1 to 7, naming array, class and value kinds.
 */
namespace PridaDex
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
