using Briteza.LanguageModel.Core;
using Snap.Core.EntityModel;

namespace Snap.Core.Common;

/// <summary>
/// A command that can fill in the label and image of a button it is placed on, as
/// ButtonAutoPopulateHelper does when the button does not own them yet.
/// </summary>
public interface IButtonAutoPopulator
{
    string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel);
    IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel);
}
