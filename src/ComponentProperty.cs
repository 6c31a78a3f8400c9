/// <summary>
/// Base of each property kind; FromTemplate declines every template unless overridden.
/// </summary>
public abstract class ComponentProperty
{
    public virtual bool FromTemplate (ComponentTemplate template)
    {
        return false;
    }
}
