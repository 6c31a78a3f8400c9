// Stand-in for the Vectrosity add-on: not the add-on. Whether a line set up with VectorManager.ObjectSetup fades with distance.
namespace Vectrosity
{
    public enum Brightness
    {
        Fog,
        None
    }
}
