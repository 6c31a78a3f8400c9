/// <summary>
/// Common base of every GenericValueWrapper&lt;T&gt;, so values of different types can share one
/// collection. It holds nothing itself.
/// </summary>
public abstract class GenericValueWrapper
{
}
