/*
 * Extends PageInfo with selection and license-lock state that views can bind to. Each setter
 * raises a property-change notification only when the value actually changes. The public
 * constructors take a callback that supplies the lock image and handles the lock button. The
 * protected constructor builds an unselectable entry straight from a page set with no callback;
 * the no-results stub uses it for a placeholder titled with the localized no-results text. The
 * copy constructor chains through the PageInfo constructor and then carries over the selection
 * state.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// This class wraps the PageInfo class to include whether the page is selected and added the ability to 
    /// lock or unlock pages based on license protection
    /// </summary>
    public class LockablePageInfo : PageInfo
    {
        /// <summary>
        /// No callback is given here, so LockImage and LockButtonCommand are left null for entries
        /// built this way.
        /// </summary>
        protected LockablePageInfo(IPageSet pageSet) : base(pageSet)
        {
            this.IsSelectable = false;
        }

        public LockablePageInfo(PageInfo pageInfo, ILockablePageInfoCallback lockableCallback, bool isSelectable = true) : base(pageInfo)
        {
            _lockableCallback = lockableCallback;
            this.IsSelectable = isSelectable;
            this.LockImage = lockableCallback.GetLockImage();
            // The command passes this instance to the shared callback, so one callback can serve
            // many pages and still know which lock button was pressed.
            this.LockButtonCommand = new MvxCommand(() => _lockableCallback.OnLockButtonCommand(this));
        }

        public LockablePageInfo(LockablePageInfo pageInfo, ILockablePageInfoCallback callback, bool isSelectable = true)
            : this((PageInfo)pageInfo, callback, isSelectable)
        {
            // The selection is copied only after the chained constructor has run.
            // IsLicenseProtected is not carried over and starts false.
            this.IsSelected = pageInfo.IsSelected;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }

        public bool IsSelectable { get; }

        private bool _isLicenseProtected;
        private readonly ILockablePageInfoCallback _lockableCallback;

        public bool IsLicenseProtected
        {
            get => _isLicenseProtected;
            set
            {
                if (_isLicenseProtected == value)
                {
                    return;
                }

                _isLicenseProtected = value;
                this.OnPropertyChanged(nameof(this.IsLicenseProtected));
            }
        }

        public IBritezaImage LockImage { get; }

        public IMvxCommand LockButtonCommand { get; }

        public static LockablePageInfo ConvertToLockablePageInfo(PageInfo pageInfo,
            ILockablePageInfoCallback lockableCallback)
        {
            return new LockablePageInfo(pageInfo, lockableCallback);
        }
    }

    public class NoResultsPageInfoStub : LockablePageInfo
    {
        public NoResultsPageInfoStub(IPageSet pageSet) : base(pageSet)
        {
            this.PageTitle = Strings.NoResultsTitle;
        }
    }
}
