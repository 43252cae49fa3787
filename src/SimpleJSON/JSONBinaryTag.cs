/*
 * Enumerates binary JSON node tags numbered from 1, so FloatValue is 7.
 */
namespace SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class,
        Value,
        IntValue,
        DoubleValue,
        BoolValue,
        FloatValue
    }
}
