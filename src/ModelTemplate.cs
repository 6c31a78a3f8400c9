/// <summary>
/// Empty abstract base shared by the domain, location and partition templates.
/// </summary>
public abstract class ModelTemplate
{
    protected ModelTemplate()
    {
    }
}
