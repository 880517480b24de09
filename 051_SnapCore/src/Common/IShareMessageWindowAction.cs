/*
 * A share destination for message-window text, with its image, localized label and async share
 * action.
 */
using Snap.Core.EntityModel;
using System.Globalization;
using System.Threading.Tasks;

namespace Snap.Core.Common;

public interface IShareMessageWindowAction
{
    IBritezaImage GetShareDestinationImage(IPageSet pageSet);
    string GetShareDestinationLabel(CultureInfo localizationCulture);
    Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet);
}
