/*
 * Implements MvvmCross's IMvxViewsContainer without keeping any mapping: every registration call
 * is ignored, and every lookup hands back the view-model type itself.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Snap.Windows.WinUI.Common.Utilities;

public class StubMvxViewsContainer : IMvxViewsContainer
{
    public void AddAll(IDictionary<Type, Type> viewModelViewLookup)
    {
    }

    public void Add(Type viewModelType, Type viewType)
    {
    }

    public void Add<TViewModel, TView>()
        where TViewModel : IMvxViewModel
        where TView : IMvxView
    {
    }

    public void AddSecondary(IMvxViewFinder finder)
    {
    }

    public void SetLastResort(IMvxViewFinder finder)
    {
    }

    public Type GetViewType(Type viewModelType)
    {
        // No lookup happens; the type passed in is returned as the view type.
        return viewModelType;
    }
}
