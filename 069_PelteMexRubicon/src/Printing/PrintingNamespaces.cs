// Namespaces that AtomPrintManager.cs and MessageWindowPrintManager.cs name in their usings. None of
// their classes is used by these files, so they are declared here empty.
namespace AppManager.UWBridge
{
}

namespace PelteMex.Atom.Entities
{
}

namespace PelteMex.Core.Printing
{
}
