using System.Threading.Tasks;
using Snap.Core.Locale;

namespace Snap.Core.Services
{
    /// <summary>
    /// Shows a licence agreement a feature needs; true when the user accepted it.
    /// </summary>
    public interface IEulaDialogHelper
    {
        Task<bool> ShowFeatureEulaConfirmationDialogAsync(ILocalizedTextProvider titleProvider, ILocalizedTextProvider messageProvider);
    }
}
