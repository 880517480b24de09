/*
 * Shows a view model's editor inside a Grid by finding the view type through a naming convention.
 * The helper first disposes and removes every existing child of the panel. It then derives the
 * view's full type name from the view model's type name and builds the view through a constructor
 * that takes the view model. Finally it adds the new view as the panel's only child. If no view
 * model or no matching type is found, it returns null and leaves the panel empty.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.ViewModels;
using MvvmCross.Base;

namespace Snap.Windows.WinUI.Common.Common
{
    public static class PanelLoadingViewHelper
    {
        private const string ViewModelPrefix = "Snap.Core";
        private const string ViewPrefix = "Snap.Windows.WinUI.Common";

        public static UserControl ChangeEditorViewBasedOnViewModel(IMvxViewModel childViewModel, Grid childPanel)
        {
            // Clearing happens before the null and lookup checks, so a failed lookup still empties
            // the panel.
            DisposeAndClearChildren(childPanel);

            if (childViewModel?.GetType() == null)
                return null;

            var viewTypeFromViewModel = GetViewTypeFromViewModel(childViewModel);
            if (viewTypeFromViewModel == null)
                return null;

            return CreateNewView(childPanel, viewTypeFromViewModel, childViewModel);
        }

        private static UserControl CreateNewView(Grid childPanel, Type viewType, IMvxViewModel viewModel)
        {
            // The view type must have a public constructor that accepts the view model, or
            // Activator throws.
            var newView = (UserControl)Activator.CreateInstance(viewType, viewModel);
            childPanel.Children.Add(newView);
            return newView;
        }

        public static Type GetViewTypeFromViewModel(IMvxViewModel viewModel)
            => GetViewTypeFromViewModelType(viewModel.GetType());

        public static Type GetViewTypeFromViewModelType(Type viewModelType)
        {
            // Every "Model" in the full name is removed, including any in the namespace, and then
            // the prefix is swapped. For example, Snap.Core.Foo.BarViewModel becomes
            // Snap.Windows.WinUI.Common.Foo.BarView. With no assembly name in the string,
            // Type.GetType searches only the calling assembly and the core library, and returns
            // null when nothing is found.
            var viewTypeFromViewModel = Type.GetType(viewModelType.FullName
                .Replace("Model", "")
                .Replace(ViewModelPrefix,ViewPrefix));
            return viewTypeFromViewModel;
        }

        private static void DisposeAndClearChildren(Grid childPanel)
        {
            foreach (var child in childPanel.Children)
                child.DisposeIfDisposable();
            childPanel.Children.Clear();
        }
    }
}
