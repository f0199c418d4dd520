/// <summary>
/// Sealed class holding no state, with only an empty constructor.
/// </summary>
public sealed class EmptyState
{
	public EmptyState()
	{
	}
}
