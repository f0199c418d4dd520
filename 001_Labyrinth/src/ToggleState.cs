/// <summary>
/// A single shared Enabled flag; WorldScreen clears it in Unload to stop loading.
/// </summary>
public sealed class ToggleState
{
	public bool Enabled;

	public ToggleState()
	{
	}
}
