// Stand-in for the home server console's extensibility types (Microsoft.HomeServer.Extensibility):
// only the members that the tab and the start program use.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Extensibility
{
    /// <summary>
    /// A console tab: created with (width, height, IConsoleServices), shown under TabText and
    /// TabImage; the console's Help button calls GetHelp.
    /// </summary>
    public interface IConsoleTab
    {
        Control TabControl { get; }
        string TabText { get; }
        Bitmap TabImage { get; }
        bool GetHelp();
    }

    /// <summary>
    /// The services the console hands to each tab; the tab keeps them and calls none.
    /// </summary>
    public interface IConsoleServices
    {
    }
}
