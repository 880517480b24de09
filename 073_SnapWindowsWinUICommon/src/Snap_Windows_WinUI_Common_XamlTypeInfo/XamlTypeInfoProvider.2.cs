/*
 * Provides untyped accessors that let XAML markup read and write properties on vocab planner
 * views, whiteboard views and tree nodes through plain object references. Each getter casts the
 * incoming instance to its concrete view or node type and returns the property as object, boxing
 * value types such as bool, int or float. Each setter casts the instance first and then the new
 * value before assigning. The number in each name pairs a getter with its setter for the same
 * member. A member with only a getter is read-only through this provider. The methods share no
 * state and can be called in any order.
 */
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// A null instance passes the reference cast and then throws NullReferenceException on the
        /// property read. An instance of any other type throws InvalidCastException.
        /// </summary>
        private object get_862_VocabListEditorDialogView_CurrentList(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListEditorDialogView)instance).CurrentList;
        }
        /// <summary>
        /// Value must be a VocabList or null. A null reference casts cleanly and stores null. An
        /// object of any other type throws InvalidCastException before the assignment runs.
        /// </summary>
        private void set_862_VocabListEditorDialogView_CurrentList(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListEditorDialogView)instance).CurrentList = (global::Snap.Core.EntityModel.VocabList)Value;
        }

        /// <summary>
        /// ViewModel has no setter here, so markup can read the dialog's view model but cannot
        /// replace it.
        /// </summary>
        private object get_863_VocabListManagementDialogView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).ViewModel;
        }
        /// <summary>
        /// This CurrentList belongs to a different dialog from get_862. Its setter expects a
        /// VocabListViewModel rather than a VocabList, so the two CurrentList members are not
        /// interchangeable.
        /// </summary>
        private object get_864_VocabListManagementDialogView_CurrentList(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).CurrentList;
        }
        /// <summary>
        /// Passing a plain VocabList, which set_862 would accept, throws InvalidCastException
        /// because this dialog holds the view-model type instead.
        /// </summary>
        private void set_864_VocabListManagementDialogView_CurrentList(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).CurrentList = (global::Snap.Core.ViewModels.VocabPlanner.ListEditor.VocabListViewModel)Value;
        }
        /// <summary>
        /// Returns the stored chooser view model as is, with no conversion or defaulting, so a
        /// dialog that never received one returns the property's current value unchanged.
        /// </summary>
        private object get_865_VocabListManagementDialogView_CreateVocabListChooserViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).CreateVocabListChooserViewModel;
        }
        /// <summary>
        /// The cast accepts a CreateVocabListChooserViewModel or a subclass of it, or null. Any
        /// unrelated object throws InvalidCastException.
        /// </summary>
        private void set_865_VocabListManagementDialogView_CreateVocabListChooserViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).CreateVocabListChooserViewModel = (global::Snap.Core.ViewModels.VocabPlanner.ListEditor.CreateVocabListChooserViewModel)Value;
        }
        /// <summary>
        /// Reads the share dialog view model held by the management dialog, which makes it
        /// available to bindings inside that dialog.
        /// </summary>
        private object get_866_VocabListManagementDialogView_NativeShareDialogViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).NativeShareDialogViewModel;
        }
        /// <summary>
        /// Assigning null is allowed by the reference cast, so whatever the view does with this
        /// property must tolerate an absent share view model.
        /// </summary>
        private void set_866_VocabListManagementDialogView_NativeShareDialogViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).NativeShareDialogViewModel = (global::Snap.Core.ViewModels.Content.NativeShareDialogViewModel)Value;
        }
        /// <summary>
        /// ExportVocabListToFileCommand is exposed read-only. A binding can invoke the command
        /// object, but cannot swap it through this provider.
        /// </summary>
        private object get_867_VocabListManagementDialogView_ExportVocabListToFileCommand(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.VocabListManagementDialogView)instance).ExportVocabListToFileCommand;
        }

        /// <summary>
        /// The bottom bar accessors follow the same pattern. ViewModel, PredictionRect and
        /// DataContextHandler are readable only, while the mask menu view model and the quick-add
        /// flag can also be written.
        /// </summary>
        private object get_868_VocabPlannerBottomBarView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).ViewModel;
        }
        /// <summary>
        /// If PredictionRect is a value type, the caller receives a boxed copy, so changing the
        /// returned object does not change the view.
        /// </summary>
        private object get_869_VocabPlannerBottomBarView_PredictionRect(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).PredictionRect;
        }
        /// <summary>
        /// Returns the mask show menu view model currently attached to the bottom bar, or null if
        /// none has been set.
        /// </summary>
        private object get_870_VocabPlannerBottomBarView_VocabPlannerMaskShowMenuViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).VocabPlannerMaskShowMenuViewModel;
        }
        /// <summary>
        /// Value is cast to VocabPlannerMaskShowMenuViewModel, so only that type, a subclass of it
        /// or null gets through.
        /// </summary>
        private void set_870_VocabPlannerBottomBarView_VocabPlannerMaskShowMenuViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).VocabPlannerMaskShowMenuViewModel = (global::Snap.Core.ViewModels.VocabPlanner.VocabPlannerMaskShowMenuViewModel)Value;
        }
        /// <summary>
        /// The bool comes back boxed. For example, an expanded quick-add area yields an object
        /// holding true, which callers must unbox with (bool).
        /// </summary>
        private object get_871_VocabPlannerBottomBarView_QuickAddIsExpanded(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).QuickAddIsExpanded;
        }
        /// <summary>
        /// Unboxing needs a boxed bool exactly. A boxed int 1 throws InvalidCastException, and a
        /// null Value throws NullReferenceException because bool cannot hold null.
        /// </summary>
        private void set_871_VocabPlannerBottomBarView_QuickAddIsExpanded(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).QuickAddIsExpanded = (bool)Value;
        }
        /// <summary>
        /// DataContextHandler has a getter and no setter for most views in this file, so the
        /// handler object is fixed by the view and is only exposed for reading.
        /// </summary>
        private object get_872_VocabPlannerBottomBarView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerBottomBarView)instance).DataContextHandler;
        }
        /// <summary>
        /// The info dialog exposes only its view model. Nothing else on this view is reachable
        /// through the provider.
        /// </summary>
        private object get_873_VocabPlannerInfoDialogView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerInfoDialogView)instance).ViewModel;
        }
        /// <summary>
        /// The overlay and the views after it each expose ViewModel and, for most of them,
        /// DataContextHandler. All of these are getters only.
        /// </summary>
        private object get_874_VocabPlannerInfoOverlayView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerInfoOverlayView)instance).ViewModel;
        }
        /// <summary>
        /// Returns the overlay's handler object by reference, so callers see the same instance the
        /// view uses.
        /// </summary>
        private object get_875_VocabPlannerInfoOverlayView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerInfoOverlayView)instance).DataContextHandler;
        }
        private object get_876_VocabPlannerOffObfuscatorView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerOffObfuscatorView)instance).ViewModel;
        }
        private object get_877_VocabPlannerOffObfuscatorView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerOffObfuscatorView)instance).DataContextHandler;
        }
        /// <summary>
        /// The prediction view is read the same way as the overlay: view model first, with its
        /// handler exposed separately in get_879.
        /// </summary>
        private object get_878_VocabPlannerPredictionView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerPredictionView)instance).ViewModel;
        }
        private object get_879_VocabPlannerPredictionView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerPredictionView)instance).DataContextHandler;
        }
        /// <summary>
        /// The side bar labels view has a view model accessor but no DataContextHandler accessor,
        /// unlike the side bar view that follows.
        /// </summary>
        private object get_880_VocabPlannerSideBarLabelsView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerSideBarLabelsView)instance).ViewModel;
        }
        private object get_881_VocabPlannerSideBarView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerSideBarView)instance).ViewModel;
        }
        private object get_882_VocabPlannerSideBarView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerSideBarView)instance).DataContextHandler;
        }
        /// <summary>
        /// The tip view's view model and handler are both read-only and are cast against
        /// VocabPlannerTipView only.
        /// </summary>
        private object get_883_VocabPlannerTipView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerTipView)instance).ViewModel;
        }
        private object get_884_VocabPlannerTipView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerTipView)instance).DataContextHandler;
        }
        /// <summary>
        /// The top bar mirrors the tip view: two getters and no setters.
        /// </summary>
        private object get_885_VocabPlannerTopBarView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerTopBarView)instance).ViewModel;
        }
        private object get_886_VocabPlannerTopBarView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabPlannerTopBarView)instance).DataContextHandler;
        }

        /// <summary>
        /// The whiteboard accessors start here. Views with writable members pair each getter with a
        /// setter that casts Value to that member's declared type.
        /// </summary>
        private object get_887_WhiteboardBarView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardBarView)instance).ViewModel;
        }
        private object get_888_WhiteboardBarView_SelectedWhiteboardItem(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardBarView)instance).SelectedWhiteboardItem;
        }
        /// <summary>
        /// Value must be a WhiteboardItem or null. Any other object throws InvalidCastException, so
        /// the selected item stays unchanged in that case.
        /// </summary>
        private void set_888_WhiteboardBarView_SelectedWhiteboardItem(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardBarView)instance).SelectedWhiteboardItem = (global::Snap.Core.ViewModels.Whiteboards.WhiteboardItem)Value;
        }
        private object get_889_WhiteboardBarView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardBarView)instance).DataContextHandler;
        }
        /// <summary>
        /// The editor's own view model is read-only, while the three related view models below can
        /// be replaced through their setters.
        /// </summary>
        private object get_890_WhiteboardEditorView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).ViewModel;
        }
        private object get_891_WhiteboardEditorView_WhiteboardBarViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).WhiteboardBarViewModel;
        }
        /// <summary>
        /// Replaces the bar view model held by the editor. The reference cast lets null through.
        /// </summary>
        private void set_891_WhiteboardEditorView_WhiteboardBarViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).WhiteboardBarViewModel = (global::Snap.Core.ViewModels.Whiteboards.WhiteboardBarViewModel)Value;
        }
        private object get_892_WhiteboardEditorView_CurrentWhiteboardCanvasViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).CurrentWhiteboardCanvasViewModel;
        }
        /// <summary>
        /// The canvas view model is writable, so markup can switch which canvas the editor shows by
        /// assigning a different WhiteboardCanvasViewModel.
        /// </summary>
        private void set_892_WhiteboardEditorView_CurrentWhiteboardCanvasViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).CurrentWhiteboardCanvasViewModel = (global::Snap.Core.ViewModels.Whiteboards.WhiteboardCanvasViewModel)Value;
        }
        private object get_893_WhiteboardEditorView_WhiteboardToolbarViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).WhiteboardToolbarViewModel;
        }
        /// <summary>
        /// Accepts only a WhiteboardToolbarViewModel, a subclass of it, or null. Anything else
        /// throws InvalidCastException.
        /// </summary>
        private void set_893_WhiteboardEditorView_WhiteboardToolbarViewModel(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).WhiteboardToolbarViewModel = (global::Snap.Core.ViewModels.Whiteboards.WhiteboardToolbarViewModel)Value;
        }
        private object get_894_WhiteboardEditorView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardEditorView)instance).DataContextHandler;
        }
        private object get_895_WhiteboardImageChooserView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardImageChooserView)instance).ViewModel;
        }
        private object get_896_WhiteboardImageChooserView_Source(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardImageChooserView)instance).Source;
        }
        /// <summary>
        /// Value is cast to ImageChooserSource, which decides what a binding may supply to this
        /// property.
        /// </summary>
        private void set_896_WhiteboardImageChooserView_Source(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardImageChooserView)instance).Source = (global::Snap.Core.ViewModels.Common.ImageChooserSource)Value;
        }
        private object get_897_WhiteboardMenuView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardMenuView)instance).ViewModel;
        }
        private object get_898_WhiteboardThicknessPickerView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardThicknessPickerView)instance).ViewModel;
        }
        /// <summary>
        /// PenWidth is returned as a boxed float, for example 4.5f, so callers need (float) to
        /// unbox it.
        /// </summary>
        private object get_899_WhiteboardThicknessPickerView_PenWidth(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardThicknessPickerView)instance).PenWidth;
        }
        /// <summary>
        /// Value must be a boxed float. A boxed double such as 2.0 throws InvalidCastException even
        /// though double-to-float converts in normal code, because unboxing only matches the exact
        /// boxed type.
        /// </summary>
        private void set_899_WhiteboardThicknessPickerView_PenWidth(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardThicknessPickerView)instance).PenWidth = (float)Value;
        }
        private object get_900_WhiteboardToolbarView_ViewModel(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).ViewModel;
        }
        /// <summary>
        /// The toolbar exposes its current whiteboard, doodle and image tools as separate writable
        /// members. Each setter casts to that tool's own type.
        /// </summary>
        private object get_901_WhiteboardToolbarView_WhiteboardTool(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).WhiteboardTool;
        }
        /// <summary>
        /// Value is cast to WhiteboardTool. A value meant for DoodleTool or ImageTool is rejected
        /// unless it is also of this type.
        /// </summary>
        private void set_901_WhiteboardToolbarView_WhiteboardTool(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).WhiteboardTool = (global::Snap.Core.Common.WhiteboardTool)Value;
        }
        private object get_902_WhiteboardToolbarView_DoodleTool(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleTool;
        }
        private void set_902_WhiteboardToolbarView_DoodleTool(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleTool = (global::Snap.Core.Common.DoodleTool)Value;
        }
        private object get_903_WhiteboardToolbarView_ImageTool(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).ImageTool;
        }
        private void set_903_WhiteboardToolbarView_ImageTool(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).ImageTool = (global::Snap.Core.Common.ImageTool)Value;
        }
        private object get_904_WhiteboardToolbarView_DoodleColor(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleColor;
        }
        /// <summary>
        /// SKColor is a SkiaSharp struct, so Value must be a boxed SKColor. A null Value throws
        /// NullReferenceException, and a boxed uint color value throws InvalidCastException.
        /// </summary>
        private void set_904_WhiteboardToolbarView_DoodleColor(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleColor = (global::SkiaSharp.SKColor)Value;
        }
        private object get_905_WhiteboardToolbarView_DoodleWidth(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleWidth;
        }
        /// <summary>
        /// This follows the same float rule as set_899: a boxed int 3 or a boxed double 3.0 throws
        /// InvalidCastException.
        /// </summary>
        private void set_905_WhiteboardToolbarView_DoodleWidth(object instance, object Value)
        {
            ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DoodleWidth = (float)Value;
        }
        private object get_906_WhiteboardToolbarView_DataContextHandler(object instance)
        {
            return ((global::Snap.Windows.WinUI.Common.Views.Whiteboards.WhiteboardToolbarView)instance).DataContextHandler;
        }

        /// <summary>
        /// Accessors up to get_914 target the Windows.UI.Xaml TreeViewNode, and those from get_915
        /// onward target the Microsoft.UI.Xaml TreeViewNode. These are distinct types, so a node
        /// from one family passed to the other family's accessor throws InvalidCastException.
        /// </summary>
        private object get_907_TreeViewNode_Children(object instance)
        {
            // Children has no setter. Callers add or remove child nodes by changing the returned
            // collection rather than replacing it.
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
        private object get_908_TreeViewNode_Content(object instance)
        {
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }
        /// <summary>
        /// Content takes Value with no cast, so any object, including null, is stored as the node's
        /// content.
        /// </summary>
        private void set_908_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).Content = Value;
        }
        private object get_909_TreeViewNode_Depth(object instance)
        {
            // Depth is an int and is returned boxed. It has no setter because it is read from the
            // node, not assigned.
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }
        private object get_910_TreeViewNode_HasChildren(object instance)
        {
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }
        private object get_911_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }
        /// <summary>
        /// HasUnrealizedChildren is a bool, so the same unboxing rules as set_871 apply: a null
        /// Value or a boxed int throws.
        /// </summary>
        private void set_911_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool)Value;
        }
        private object get_912_TreeViewNode_IsExpanded(object instance)
        {
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }
        /// <summary>
        /// Setting IsExpanded requires a boxed bool. Passing the string "true" throws
        /// InvalidCastException rather than being parsed.
        /// </summary>
        private void set_912_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool)Value;
        }
        /// <summary>
        /// Parent is read-only. A node's place in the tree changes only through a parent's Children
        /// collection.
        /// </summary>
        private object get_913_TreeViewNode_Parent(object instance)
        {
            return ((global::Windows.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }
        /// <summary>
        /// Casts to Windows.UI.Xaml.DependencyObject rather than to TreeViewNode, so any object of
        /// that family is accepted here. This returns the Dispatcher tied to that object.
        /// </summary>
        private object get_914_DependencyObject_Dispatcher(object instance)
        {
            return ((global::Windows.UI.Xaml.DependencyObject)instance).Dispatcher;
        }
        /// <summary>
        /// From here the same members are read from the Microsoft.UI.Xaml TreeViewNode. They follow
        /// the same read-only and writable split as get_907 to get_913.
        /// </summary>
        private object get_915_TreeViewNode_Children(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
        private object get_916_TreeViewNode_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }
        /// <summary>
        /// As with set_908, Value is assigned without a cast, so this setter never throws for the
        /// value itself. Only a wrong instance type fails.
        /// </summary>
        private void set_916_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = Value;
        }
        private object get_917_TreeViewNode_Depth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }
        private object get_918_TreeViewNode_HasChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }
        private object get_919_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }
        /// <summary>
        /// Value must be a boxed bool. A null Value throws NullReferenceException when it is
        /// unboxed.
        /// </summary>
        private void set_919_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool)Value;
        }
        private object get_920_TreeViewNode_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }
        /// <summary>
        /// Same rule as set_912: only a boxed bool is accepted. The node family here is the
        /// Microsoft.UI.Xaml one.
        /// </summary>
        private void set_920_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool)Value;
        }
        private object get_921_TreeViewNode_Parent(object instance)
        {
            // Returns the parent as a Microsoft.UI.Xaml TreeViewNode reference, or null when the
            // node has no parent.
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }
    }
}
