using System.Threading.Tasks;
using PelteMex.Atom;

namespace AtlasCore.Refactor.AppManager
{
    /// <summary>
    /// Prints the text of a message window.
    /// </summary>
    public interface IMessageWindowPrinter
    {
        Task Print(MessageWindow messageWindow);
    }
}
