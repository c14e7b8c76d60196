/*
 * An empty public class with no members or state.
 */
namespace TelleRen.Utilities.Client
{
    public class CommonFunctions
    {
    }
}
