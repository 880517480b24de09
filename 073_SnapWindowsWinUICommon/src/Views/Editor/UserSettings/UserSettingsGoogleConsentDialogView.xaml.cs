namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings
{
   using Snap.Windows.WinUI.Common.Views.Common;
   using Snap.Core.ViewModels.Editor.UserSettings;

   /// <summary>
   /// <see cref="SnapDialog"/> representing the standard user settings Google consent screen 
   /// </summary>
   public sealed partial class UserSettingsGoogleConsentDialogView : SnapDialog
   {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="viewModel"><see cref="UserSettingsGoogleConsentDialogViewModel"/> associated with this dialog. Should never be null.</param>
      public UserSettingsGoogleConsentDialogView(UserSettingsGoogleConsentDialogViewModel viewModel) : base("SnapContentDialogStyle")
      {
         this.InitializeComponent();
         this.DataContextHandler.DataContext = viewModel;
      }

      /// <summary>
      /// <see cref="UserSettingsGoogleConsentDialogViewModel"/> associated with this dialog
      /// </summary>
      public new UserSettingsGoogleConsentDialogViewModel ViewModel
      {
         // Every x:Bind in the XAML reads through this cast, so DataContext must hold this view
         // model type. Any other object throws InvalidCastException, and a null DataContext gives
         // null.
         get => (UserSettingsGoogleConsentDialogViewModel) this.DataContext;
      }
   }
}
