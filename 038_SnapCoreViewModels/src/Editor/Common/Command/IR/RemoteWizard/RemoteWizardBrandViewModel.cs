/*
 * Lets the user pick a device brand for one device type. The brand list comes from the signal
 * library resolved through the IoC container, and a case-insensitive prefix search filters it on a
 * single-threaded task queue. The results are exposed as a flat collection and as groups keyed by
 * first letter. SearchTerm only stores the text, so UpdateFilteredValues must be called to apply
 * it, and searches that have gone stale are discarded instead of being published.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard
{
    public class RemoteWizardBrandViewModel : RemoteWizardSubViewModel<IDeviceBrand>, ILocalizable, IDisposable
    {
        /// <summary>
        /// Complete brand list for the current device type; every search filters this list, and
        /// InitValues replaces it.
        /// </summary>
        private List<IDeviceBrand> _allBrands;
        private IDeviceType _deviceType;
        /// <summary>
        /// Runs searches one at a time off the caller's thread; it is null after Dispose, so
        /// UpdateFilteredValues must not be called after that.
        /// </summary>
        private SingleThreadedTaskQueue _searchThread;
        private ObservableCollection<IDeviceBrand> _filteredBrands;
        private string _searchTerm;
        private string _selectBrandLabel;
        private string _unknownBrandLabel;
        private string _searchPlaceholderLabel;
        private string _noResultsLabel;
        
        public RemoteWizardBrandViewModel(int index, IDeviceType deviceType, Action<IDeviceBrand> resultAction)
            : base(index, resultAction)
        {
            _searchThread = new SingleThreadedTaskQueue("BrandSearch");
            _deviceType = deviceType;
            // _deviceType has to be assigned before InitValues, which reads its DeviceTypeId.
            Localize();
            InitValues();
        }
        
        /// <summary>
        /// IDeviceBrand list, grouped by the first letter of IDeviceBrand.Brand
        /// </summary>
        public IEnumerable<IGrouping<string, IDeviceBrand>> BrandGroups => FilteredBrands?.GroupBy(b => b.Brand.Substring(0, 1));
        /// <summary>
        /// BrandGroups is computed from this collection with Substring(0, 1), so every Brand needs
        /// at least one character; GroupBy keeps first-appearance order and treats "a" and "A" as
        /// different keys.
        /// </summary>
        public ObservableCollection<IDeviceBrand> FilteredBrands
        {
            get => _filteredBrands;
            private set
            {
                // Equals compares references here, so each new collection built by InitValues or
                // UpdateFilteredValues passes and raises all three notifications; BrandGroups and
                // NoResultsLabelVisible are raised because both derive from this collection.
                if (Equals(_filteredBrands, value))
                    return;
                _filteredBrands = value;
                RaisePropertyChanged(() => BrandGroups);
                RaisePropertyChanged(() => NoResultsLabelVisible);
                RaisePropertyChanged(() => FilteredBrands);
            }
        }

        /// <summary>
        /// Setting the term filters nothing; callers run UpdateFilteredValues afterwards.
        /// </summary>
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                if (Equals(_searchTerm, value)) return;
                _searchTerm = value;
                RaisePropertyChanged(() => SearchTerm);
            }
        }

        /// <summary>
        /// False while no list is loaded; true only for a loaded but empty result.
        /// </summary>
        public bool NoResultsLabelVisible => FilteredBrands != null && !FilteredBrands.Any();
        public string SelectBrandLabel
        {
            get => _selectBrandLabel;
            private set
            {
                if (Equals(_selectBrandLabel, value)) return;
                _selectBrandLabel = value;
                RaisePropertyChanged(() => SelectBrandLabel);
            }
        }

        public string UnknownBrandLabel
        {
            get => _unknownBrandLabel;
            private set
            {
                if (Equals(_unknownBrandLabel, value)) return;
                _unknownBrandLabel = value;
                RaisePropertyChanged(() => UnknownBrandLabel);
            }
        }
        
        public string SearchPlaceholderLabel
        {
            get => _searchPlaceholderLabel;
            private set
            {
                if (Equals(_searchPlaceholderLabel, value)) return;
                _searchPlaceholderLabel = value;
                RaisePropertyChanged(() => SearchPlaceholderLabel);
            }
        }

        public string NoResultsLabel
        {
            get => _noResultsLabel;
            private set
            {
                if (Equals(_noResultsLabel, value)) return;
                _noResultsLabel = value;
                RaisePropertyChanged(() => NoResultsLabel);
            }
        }
        
        public void Dispose()
        {
            _searchThread?.Dispose();
            _searchThread = null;
            GC.SuppressFinalize(this);
        }

        #region ILocalizable

        public void Localize()
        {
            SelectBrandLabel = Strings.SelectBrand;
            UnknownBrandLabel = Strings.UnknownBrand;
            SearchPlaceholderLabel = Strings.SearchBrands;
            NoResultsLabel = Strings.NoResultsTitle;
        }

        #endregion ILocalizable

        /// <summary>
        /// Reloads the brand list for the new type, replacing any current filter with the full
        /// list.
        /// </summary>
        public void SetDeviceType(IDeviceType deviceType)
        {
            _deviceType = deviceType;
            InitValues();
        }

        /// <summary>
        /// Snapshots the term, filters on the queue, and publishes only if the term is unchanged,
        /// so an older search finishing late cannot overwrite newer results. Being async void, its
        /// exceptions cannot be awaited by the caller.
        /// </summary>
        public async void UpdateFilteredValues()
        {
            var requestedSearchTerm = SearchTerm;
            var searchResults = new List<IDeviceBrand>();
            await _searchThread.Run(() =>
            {
                // Skips work already stale when the queue reaches it. Example: jobs queued for
                // "so" and then "son" while SearchTerm is now "son"; the "so" job returns an empty
                // list, and the check below drops it.
                if(requestedSearchTerm != SearchTerm) return; 
                // Prefix match with ToLower on both sides, so "SON" matches "Sony"; a null or
                // empty term yields the whole list.
                searchResults.AddRange(!string.IsNullOrEmpty(requestedSearchTerm) ?
                    _allBrands.Where(b => b.Brand.ToLower().StartsWith(requestedSearchTerm.ToLower())) :
                    _allBrands);
            });

            // Checked again after the await because the term may have changed while the search
            // ran.
            if (requestedSearchTerm == SearchTerm)
            {
                FilteredBrands = new ObservableCollection<IDeviceBrand>(searchResults);
            }
        }

        /// <summary>
        /// Only clears the text; FilteredBrands keeps its last results until the next filter or
        /// reload.
        /// </summary>
        public override void OnNavigatingFrom()
        {
            SearchTerm = null;
        }

        private void InitValues()
        {
            // Resolved on every call, so each reload reads from the library registered at that
            // moment.
            var brands = CoreIoc.Provider.Resolve<ISignalLibrary>();
            _allBrands = brands.GetDeviceBrands(_deviceType.DeviceTypeId).ToList();
            // Resets the view to the full list without touching SearchTerm.
            FilteredBrands = new ObservableCollection<IDeviceBrand>(_allBrands);
        }
    }
}
