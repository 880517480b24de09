/*
 * Shows a wizard page warning that more pages were chosen than a print threshold allows. The
 * constructor stores both numbers, loads the warning icon and calls Localize, which rebuilds the
 * Print button label and the message from the stored numbers, so calling it again after a language
 * change refreshes the page.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class PagePrintingWarningViewModel : WizardPageViewModelBase
    {
        private readonly int _pageCount;
        private readonly uint _warningThreshold;

        public PagePrintingWarningViewModel(int pageCount, uint warningThreshold) :
            base("GenericWarning")
        {
            _pageCount = pageCount;
            _warningThreshold = warningThreshold;

            WarningIcon = CoreIoc.Provider.Resolve<IResourceService>().GetImage("warning_black.emf");
            // Next starts enabled because the page only informs; pressing it, labelled Print,
            // moves the wizard on.
            NextEnabled = true;
            Localize();
        }

        #region Properties

        IBritezaImage _warningIcon;
        public IBritezaImage WarningIcon
        {
            get { return _warningIcon; }
            private set
            {
                if (Equals(_warningIcon, value))
                {
                    return;
                }
                _warningIcon = value;
                RaisePropertyChanged(() => WarningIcon);
            }
        }

        string _warningText;
        public string WarningText
        {
            get { return _warningText; }
            private set
            {
                if (string.Equals(_warningText, value))
                {
                    return;
                }
                _warningText = value;
                RaisePropertyChanged(() => WarningText);
            }
        }

        #endregion

        #region Base overrides

        public override void Localize()
        {
            base.Localize();

            NextButtonLabel = Strings.Print;

            // The threshold fills the first placeholder and the page count the second; with a
            // threshold of 50 and 80 pages, they go in as 50 then 80.
            WarningText = string.Format(Strings.PrintTooManyPagesWarningFormat,
                _warningThreshold, _pageCount);
        }

        #endregion
    }
}
