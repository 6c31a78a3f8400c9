/// <summary>
/// How a view control stretches to its parent's bounds: not at all, in width, in height or in both.
/// </summary>
public enum FillModes
{
	None,
	Horizontal,
	Vertical,
	Both
}
