/*
 * Holds compile-time property-name constants for the change notifications of
 * ImportPackagePickerViewModel. Because each value comes from nameof, renaming a property updates
 * its constant, and a removed property stops the build.
 */
namespace Snap.Core.ViewModels.Editor.ImportExport;

/// <summary>
/// Names of the <see cref="ImportPackagePickerViewModel"/> properties its setters raise changes for.
/// </summary>
internal static class ImportPackagePickerViewModelPropertyNames
{
	public const string PackageGroups = nameof(ImportPackagePickerViewModel.PackageGroups);
	public const string ShowSortOptions = nameof(ImportPackagePickerViewModel.ShowSortOptions);
	public const string Sort = nameof(ImportPackagePickerViewModel.Sort);
	public const string SearchPlaceholderText = nameof(ImportPackagePickerViewModel.SearchPlaceholderText);
	public const string SearchTerm = nameof(ImportPackagePickerViewModel.SearchTerm);
	public const string DescriptionViewModel = nameof(ImportPackagePickerViewModel.DescriptionViewModel);
	public const string SyncInfoViewModel = nameof(ImportPackagePickerViewModel.SyncInfoViewModel);
	/// <summary>
	/// ShowRetry and RetryText are separate names; raising one does not refresh bindings of the
	/// other.
	/// </summary>
	public const string ShowRetry = nameof(ImportPackagePickerViewModel.ShowRetry);
	public const string RetryText = nameof(ImportPackagePickerViewModel.RetryText);
}
