// Stand-in for the Vectrosity add-on: not the add-on. How the corners of a line are filled.
namespace Vectrosity
{
    public enum Joins
    {
        Fill,
        Weld,
        None
    }
}
