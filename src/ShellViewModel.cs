/*
 * Exported through MEF as the IShell; it adds no members of its own.
 */
using System.ComponentModel.Composition;

namespace brataVia
{
    [Export(typeof (IShell))]
    public class ShellViewModel : IShell
    {
    }
}
