// Stand-in for the Vectrosity add-on: not the add-on. How the points of a line are joined.
namespace Vectrosity
{
    public enum LineType
    {
        /// <summary>Each point joins the next, one segment fewer than points.</summary>
        Continuous,

        /// <summary>Points go in pairs, one segment per pair.</summary>
        Discrete
    }
}
