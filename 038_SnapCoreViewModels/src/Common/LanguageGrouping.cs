/*
 * Wraps a set of LanguageInfoItem entries as a keyed group, and the key is also the localization
 * key for the header text. The constructor stores the items and then calls Localize. Localize
 * fills the header and description for the current Strings.Culture, localizes every item again,
 * and picks a help image through the IoC resource service. ShowDescriptionCommand passes the group
 * itself to the callback supplied by whoever created it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common;

public class LanguageGrouping : IGrouping<string, LanguageInfoItem>, ILocalizable
{
  private readonly string _descriptionKey;
  private readonly IEnumerable<LanguageInfoItem> _languageItems;

  public LanguageGrouping(string key, string descriptionKey, IEnumerable<LanguageInfoItem> languageItems, Action<LanguageGrouping> onShowDescription)
  {
    Key = key;
    _descriptionKey = descriptionKey;
    _languageItems = languageItems;
    // The lambda captures this, so the callback always receives this group instance, whichever
    // view runs the command.
    ShowDescriptionCommand = new MvxCommand(() => onShowDescription(this));

    Localize();
  }

  public string HeaderText { get; private set; }

  public string DescriptionText { get; private set; }

  public IBritezaImage HelpImage { get; private set; }

  public IMvxCommand ShowDescriptionCommand { get; }

  public IEnumerator<LanguageInfoItem> GetEnumerator()
  {
    return _languageItems.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return GetEnumerator();
  }

  public string Key { get; }

  public void Localize()
  {
    HeaderText = Localizer.Instance.Localize(Key, Strings.Culture);
    DescriptionText = Localizer.Instance.Localize(_descriptionKey, Strings.Culture);

    foreach(LanguageInfoItem item in _languageItems)
    {
      item.Localize();
    }

    var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    // An Arabic UI culture gets its own question-mark image. Every other culture falls back to the
    // default one.
    if(Strings.Culture.TwoLetterISOLanguageName == "ar")
    {
      HelpImage = resourceService.GetImage(@"question_mark_arabic.emf");
    }
    else
    {
      HelpImage = resourceService.GetImage(@"question_mark.emf");
    }
  }
}
