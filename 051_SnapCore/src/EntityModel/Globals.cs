namespace Snap.Core.EntityModel
{
	/// <summary>
	/// Names of the tables of the global settings database: SQLite.Net names a table after its class
	/// unless a Table attribute says otherwise.
	/// </summary>
	public static class Globals
	{
		public const string GlobalSettingsTableName = nameof(GlobalSettings);

		public const string BreadcrumbsTableName = nameof(Breadcrumbs);
	}
}
