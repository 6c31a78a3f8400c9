// Stand-in for the Vectrosity add-on: not the add-on. When a line set up with VectorManager.ObjectSetup is shown.
namespace Vectrosity
{
    public enum Visibility
    {
        Dynamic,
        Static,
        Always,
        None
    }
}
