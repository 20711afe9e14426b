/// <summary>
/// The three gem colours, each with its own chest and holder slots on a boat.
/// </summary>
public enum GemColor
{
	Blue,
	Red,
	Yellow
}
