// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    /// <summary>
    /// The registry of view model to view pairs that MvxSetup gets from CreateViewsContainer.
    /// </summary>
    public interface IMvxViewsContainer : IMvxViewFinder
    {
        void AddAll(IDictionary<Type, Type> viewModelViewLookup);

        void Add(Type viewModelType, Type viewType);

        void Add<TViewModel, TView>()
            where TViewModel : IMvxViewModel
            where TView : IMvxView;

        void AddSecondary(IMvxViewFinder finder);

        void SetLastResort(IMvxViewFinder finder);
    }
}
