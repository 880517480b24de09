#pragma warning disable 1591

using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Snap_Windows_WinUI_CommonVtableClasses.Snap_Windows_WinUI_Common_Views_Editor_Button_FontPickerViewWinRTTypeDetails))]
    public sealed class AccessMethodSettingScanningAutoscanAfterView : global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel> BindingDescription;

        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel> _bindingContext;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private global::Microsoft.UI.Xaml.Controls.ListView ListView; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem ScanAfterSelectionItem; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem ScanAfterPageChangeItem; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem ScanAfterSpeakingItem; 

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private bool _contentLoaded;


        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private AccessMethodSettingScanningAutoscanAfterView.IAccessMethodSettingScanningAutoscanAfterView_Bindings Bindings;

        public AccessMethodSettingScanningAutoscanAfterView()
        {
            this.InitializeComponent();

            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// Gets an instance of the ViewModel for this view.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel)DataContext;

        protected override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, global::Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems?.FirstOrDefault() is not global::Microsoft.UI.Xaml.Controls.ListViewItem listViewItem)
                return;

            if (listViewItem.Tag != null)
            {
                ViewModel.ShowSubEditor((global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsAutoscanAfterSubEditorType)listViewItem.Tag);
            }

            listViewItem.IsSelected = false;
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Snap.Windows.WinUI.Common/Views/Editor/UserSettings/Access/AccessMethodSettingScanningAutoscanAfterView.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, /* target type = 'System.Object' */ object target)
        {
            switch(connectionId)
            {
                case 3:
                    this.ListView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    break;
                case 4:
                    this.ScanAfterSelectionItem = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem>(target);
                    break;
                case 5:
                    this.ScanAfterPageChangeItem = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem>(target);
                    break;
                case 6:
                    this.ScanAfterSpeakingItem = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem>(target);
                    break;
                default:
                    break;
            }
            this._contentLoaded = true;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            if(connectionId == 1)
            {
                global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage element1 = (global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage)target;
                AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings bindings = new AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings();
                returnValue = bindings;
                bindings.SetDataRoot(this);
                bindings.SetConverterLookupRoot(this);
                this.Bindings = bindings; 

                element1.Loading += bindings.Loading;
            }
            return returnValue;
        }

        static AccessMethodSettingScanningAutoscanAfterView()
        {
            var bindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel>();
            bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);

            AccessMethodSettingScanningAutoscanAfterView.BindingDescription = bindingDescription;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class XamlBindingSetters
        {
            public static void Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_BackButtonCommand(global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar obj, global::System.Windows.Input.ICommand value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = (global::System.Windows.Input.ICommand)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
                obj.BackButtonCommand = value;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_BackButtonText(global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.BackButtonText = value ?? global::System.String.Empty;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_Title(global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.Title = value ?? global::System.String.Empty;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_TitleLabel(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.TitleLabel = value ?? global::System.String.Empty;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_SwitchValue(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem obj, bool value)
            {
                obj.SwitchValue = value;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Common_StandardListViewItem_TitleLabel(global::Snap.Windows.WinUI.Common.Views.Common.StandardListViewItem obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.TitleLabel = value ?? global::System.String.Empty;
            }
            public static void Set_Snap_Windows_WinUI_Common_Views_Common_StandardListViewItem_ValueLabel(global::Snap.Windows.WinUI.Common.Views.Common.StandardListViewItem obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.ValueLabel = value ?? global::System.String.Empty;
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Snap_Windows_WinUI_CommonVtableClasses.Snap_Windows_WinUI_Common_Views_Editor_UserSettings_NewUser_NewUserWizardDownloadInProgressView_NewUserWizardDownloadInProgressView_obj1_BindingsWinRTTypeDetails))]
        private class AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IAccessMethodSettingScanningAutoscanAfterView_Bindings
        {
            private global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources;

            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot;

            private global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar obj2;
            private global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem obj4;
            private global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem obj5;
            private global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem obj6;
            private AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings.AccessMethodSettingScanningAutoscanAfterView_obj1_BindingsTracking bindingsTracking;

            public AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings()
            {
                this.bindingsTracking = new AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings.AccessMethodSettingScanningAutoscanAfterView_obj1_BindingsTracking(this);
            }

            // IComponentConnector
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 2:
                    this.obj2 = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar>(target);
                    break;
                    case 4:
                    this.obj4 = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem>(target);
                    this.bindingsTracking.RegisterTwoWayListener_4(this.obj4);
                    break;
                    case 5:
                    this.obj5 = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem>(target);
                    this.bindingsTracking.RegisterTwoWayListener_5(this.obj5);
                    break;
                    case 6:
                    this.obj6 = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem>(target);
                    break;
                    default:
                    break;
                }
            }
            // IComponentConnector
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            // IAccessMethodSettingScanningAutoscanAfterView_Bindings
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }

            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement rootElement;
                    this.converterLookupRoot.TryGetTarget(out rootElement);
                    this.localResources = rootElement.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key) ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            // Update methods for each path node used in binding steps.
            private void  Update_(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView obj, int phase)
            {
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_NavigateBackCommand(obj.NavigateBackCommand, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel(obj.ViewModel, phase);
                    }
                }
            }
            private void  Update_NavigateBackCommand(global::MvvmCross.Commands.IMvxCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_BackButtonCommand(this.obj2, obj, null);
                }
            }
            private void  Update_ViewModel(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_ParentTitle(obj.ParentTitle, phase);
                        this.Update_ViewModel_Title(obj.Title, phase);
                        this.Update_ViewModel_ScanAfterSelectionLabel(obj.ScanAfterSelectionLabel, phase);
                        this.Update_ViewModel_ScanAfterSelection(obj.ScanAfterSelection, phase);
                        this.Update_ViewModel_ScanAfterPageChangeLabel(obj.ScanAfterPageChangeLabel, phase);
                        this.Update_ViewModel_ScanAfterPageChange(obj.ScanAfterPageChange, phase);
                        this.Update_ViewModel_ScanAfterSpeakingLabel(obj.ScanAfterSpeakingLabel, phase);
                        this.Update_ViewModel_ScanAfterSpeaking(obj.ScanAfterSpeaking, phase);
                    }
                }
            }
            private void  Update_ViewModel_ParentTitle(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_BackButtonText(this.obj2, obj, null);
                }
            }
            private void  Update_ViewModel_Title(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Common_NavigationBar_Title(this.obj2, obj, null);
                }
            }
            private void  Update_ViewModel_ScanAfterSelectionLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_TitleLabel(this.obj4, obj, null);
                }
            }
            private void  Update_ViewModel_ScanAfterSelection(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_SwitchValue(this.obj4, obj);
                }
            }
            private void  Update_ViewModel_ScanAfterPageChangeLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_TitleLabel(this.obj5, obj, null);
                }
            }
            private void  Update_ViewModel_ScanAfterPageChange(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Editor_SwitchListViewItem_SwitchValue(this.obj5, obj);
                }
            }
            private void  Update_ViewModel_ScanAfterSpeakingLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Common_StandardListViewItem_TitleLabel(this.obj6, obj, null);
                }
            }
            private void  Update_ViewModel_ScanAfterSpeaking(global::Briteza.Access.BasicAccess.AutoScanAfterSpeaking obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    AccessMethodSettingScanningAutoscanAfterView.XamlBindingSetters.Set_Snap_Windows_WinUI_Common_Views_Common_StandardListViewItem_ValueLabel(this.obj6, (string)this.LookupConverter("AutoScanAfterSpeakingConverter").Convert(obj, typeof(string), null, null), null);
                }
            }
            // Update the TwoWay bindings.
            private void  UpdateTwoWay_4_SwitchValue() 
            {
                if (this.initialized && this.dataRoot != null)
                {
                    if (this.dataRoot.ViewModel != null)
                    {
                        this.dataRoot.ViewModel.ScanAfterSelection = this.obj4.SwitchValue;
                    }
                }
            }
            private void  UpdateTwoWay_5_SwitchValue() 
            {
                if (this.initialized && this.dataRoot != null)
                {
                    if (this.dataRoot.ViewModel != null)
                    {
                        this.dataRoot.ViewModel.ScanAfterPageChange = this.obj5.SwitchValue;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class AccessMethodSettingScanningAutoscanAfterView_obj1_BindingsTracking
            {
                global::System.WeakReference<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings> weakRefToBindingObj;

                public AccessMethodSettingScanningAutoscanAfterView_obj1_BindingsTracking(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings>(obj);
                }

                public AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings TryGetBindingObject()
                {
                    global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings target = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out target);
                        if (target == null)
                        {
                            // Clear out the Weak Reference, as the target is no longer alive.
                            weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return target;
                }

                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_ViewModel(null);
                }

                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings target = TryGetBindingObject();
                    if (target != null)
                    {
                        string propName = e.PropertyName;
                        global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel source = sender as global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (source != null)
                            {
                                target.Update_ViewModel_ParentTitle(source.ParentTitle, DATA_CHANGED);
                                target.Update_ViewModel_Title(source.Title, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterSelectionLabel(source.ScanAfterSelectionLabel, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterSelection(source.ScanAfterSelection, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterPageChangeLabel(source.ScanAfterPageChangeLabel, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterPageChange(source.ScanAfterPageChange, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterSpeakingLabel(source.ScanAfterSpeakingLabel, DATA_CHANGED);
                                target.Update_ViewModel_ScanAfterSpeaking(source.ScanAfterSpeaking, DATA_CHANGED);
                            }
                            return;
                        }
                        switch (propName)
                        {
                            case "ParentTitle":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ParentTitle(source.ParentTitle, DATA_CHANGED);
                                }
                                break;
                            case "Title":
                                if (source != null)
                                {
                                    target.Update_ViewModel_Title(source.Title, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterSelectionLabel":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterSelectionLabel(source.ScanAfterSelectionLabel, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterSelection":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterSelection(source.ScanAfterSelection, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterPageChangeLabel":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterPageChangeLabel(source.ScanAfterPageChangeLabel, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterPageChange":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterPageChange(source.ScanAfterPageChange, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterSpeakingLabel":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterSpeakingLabel(source.ScanAfterSpeakingLabel, DATA_CHANGED);
                                }
                                break;
                            case "ScanAfterSpeaking":
                                if (source != null)
                                {
                                    target.Update_ViewModel_ScanAfterSpeaking(source.ScanAfterSpeaking, DATA_CHANGED);
                                }
                                break;
                            default:
                            break;
                        }
                    }
                }
                public void UpdateChildListeners_ViewModel(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel obj)
                {
                    if (obj != this.cache_ViewModel)
                    {
                        if (this.cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            this.cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            this.cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }
                private global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel cache_ViewModel;

                public void RegisterTwoWayListener_4(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem sourceObject) 
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem.SwitchValueProperty,
                        (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                        {
                            AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings target = TryGetBindingObject();
                            if (target != null)
                            {
                                target.UpdateTwoWay_4_SwitchValue();
                            }
                        });
                }
                public void RegisterTwoWayListener_5(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem sourceObject) 
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem.SwitchValueProperty,
                        (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                        {
                            AccessMethodSettingScanningAutoscanAfterView.AccessMethodSettingScanningAutoscanAfterView_obj1_Bindings target = TryGetBindingObject();
                            if (target != null)
                            {
                                target.UpdateTwoWay_5_SwitchValue();
                            }
                        });
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private interface IAccessMethodSettingScanningAutoscanAfterView_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        private interface IAccessMethodSettingScanningAutoscanAfterView_BindingsScopeConnector
        {
            global::System.WeakReference Parent { get; set; }
            bool ContainsElement(int connectionId);
            void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
        }
    }
}

#pragma warning restore 1591
