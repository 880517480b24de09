/*
 * Groups page set items by owning user and language, keyed by a tuple of the user's descriptor and
 * the resolved culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PropertyChanged;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    [AddINotifyPropertyChangedInterface]
    public sealed class UserCulturePageSetGrouping : BasePageSetGrouping<Tuple<IUserDescriptor, CultureInfo>>
    {
        public UserCulturePageSetGrouping(IUserDescriptor userDescriptor, string isoLanguageCode, IEnumerable<NewPageSetItemInfo> pageSetItemInfos) : base(pageSetItemInfos)
        {
            var cultureInfo = LanguageUtilities.TryGetCultureInfo(isoLanguageCode);

            Key = new Tuple<IUserDescriptor, CultureInfo>(userDescriptor, cultureInfo);

            Localize();
        }

        public override CultureInfo CultureInfo => Key.Item2;

        public override void Localize()
        {
            // The title places the user's friendly name into a localized format. The detail is the
            // culture's own native name, which does not depend on the UI language.
            GroupTitleText = string.Format(Strings.UsersPageSetsFormat, Key.Item1.FriendlyName);
            GroupDetailText = Key.Item2.NativeName;
        }
    }
}
