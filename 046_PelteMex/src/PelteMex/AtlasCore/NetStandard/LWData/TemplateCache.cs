using System;
using System.IO;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.AtlasCore.NetStandard.LWData
{
	/// <summary>
	/// Catalogue of the project templates in the application's and the user's Templates folders
	/// (the folder name is the plainest choice; nothing names it). The templates named at
	/// construction are the application's own and are left out of the catalogue.
	/// </summary>
	public class TemplateCache : ProjectCache
	{
		private string[] _hiddenTemplateNames;
		private bool _constructed;

		public TemplateCache(string[] hiddenTemplateNames, bool registerForSearch, bool async)
			: base(ProjectFileType.ProjectTemplate, TemplateDirectories(), registerForSearch, async)
		{
			// The base constructor's build is skipped (the names are not known then); the
			// catalogue is built here, once.
			_hiddenTemplateNames = hiddenTemplateNames;
			_constructed = true;
			Rebuild(async);
		}

		protected override bool Rebuild()
		{
			return _constructed && base.Rebuild();
		}

		protected override void AddProject(ProjectCacheRecord projRec, int numPages)
		{
			if (_hiddenTemplateNames != null && Array.IndexOf(_hiddenTemplateNames, projRec.FriendlyName) >= 0)
				return;

			base.AddProject(projRec, numPages);
		}

		private static string[] TemplateDirectories()
		{
			return new[]
			{
				Path.Combine(LWDataManager.ApplicationDataPath ?? string.Empty, "Templates"),
				Path.Combine(LWDataManager.UserPath, "Templates")
			};
		}
	}
}
