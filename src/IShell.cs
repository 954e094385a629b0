/*
 * Declares IShell, an interface with no members to implement.
 */
namespace brataVia
{
    public interface IShell
    {
    }
}
