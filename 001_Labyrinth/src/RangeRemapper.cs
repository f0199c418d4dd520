/// <summary>
/// Returns one fixed product of its inputs; when scoreT equals scoreEnd the divisor is zero, giving
/// infinity or NaN.
/// </summary>
public sealed class RangeRemapper
{
    public static float Remap(float posStart, float posEnd, float scoreStart, float scoreEnd, float scoreT)
    {
        return (posEnd - scoreEnd + posStart)*((scoreStart - posEnd)/(scoreT - scoreEnd));
    }
}
