/*
 * Runs a JavaScript string asynchronously and returns a tuple of command and result strings.
 */
using System.Threading.Tasks;

namespace Snap.Core.Utilities
{
    public delegate Task<(string command, string result)> JavaScriptEvaluator(string jsToExecute);
}
