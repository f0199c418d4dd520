/// <summary>
/// Abstract noise source that gives a float for 2D or 3D coordinates.
/// </summary>
public abstract class NoiseGenerator
{
	// Methods
	public abstract float Sample(float x, float y);
	public abstract float Sample(float x, float y, float z);
}
