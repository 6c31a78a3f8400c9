/// <summary>
/// The kind of a BackstoryElement. No kind is named by the code yet.
/// </summary>
public enum BackstoryElementTypes
{
}
