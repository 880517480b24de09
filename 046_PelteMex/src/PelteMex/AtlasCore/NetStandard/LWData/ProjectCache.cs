/*
 * Builds an in-memory folder tree of the project files found under a set of directories and serves
 * that tree to the search system. A rebuild scans each existing directory recursively for files
 * with the project extension, opens each one to read its properties, and files a record under an
 * "all" folder plus one nested folder per category, or under the root when it has none. An async
 * rebuild runs on a CacheBuilder worker, and IsLoaded blocks searching and SetSearchRoot until
 * that worker finishes. WaitForLoad awaits a completion source that the worker's finish event
 * sets. Dispose aborts a running build and unregisters the search provider if the constructor
 * registered one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using DataManager;
using Common.NetStandard;

namespace PelteMex.AtlasCore.NetStandard.LWData
{
	public class ProjectCache : ISearchable, IDisposable
	{

		#region Private Variables

		/// <summary>
		/// Created for each async rebuild and canceled when a later Rebuild replaces it; stays null
		/// if only sync builds ran, so WaitForLoad returns at once.
		/// </summary>
		private TaskCompletionSource<bool> _workCompleted;
		private DataFolder _rootFolder;
		private DataFolder _allProjectsFolder;
		private DataFolder _recentProjectsFolder;
		private DataFolder _searchRoot;
		/// <summary>
		/// Null means loaded to IsLoaded, so a sync build counts as loaded as soon as it returns.
		/// </summary>
		private CacheBuilder _cacheBuilder;
		private string[] _projectDirs;
		private ProjectFileType _projType;
		/// <summary>
		/// Set only when the constructor registered a provider, so Dispose unregisters only what
		/// this instance registered.
		/// </summary>
		private bool _unregisterSearch;
		private bool _disposed;
		#endregion

		
		#region Properties

		public DataFolder RootFolder
		{
			get { return _rootFolder; }
		}

		public DataFolder AllProjectsFolder
		{
			get { return _allProjectsFolder; }
		}

		public DataFolder RecentProjectsFolder
		{
			get { return _recentProjectsFolder; }
		}

		public DataFolder SearchRoot
		{
			get { return _searchRoot; }
		}

		#endregion

		#region Constructor -- Destructor

		/// <summary>
		/// With async true the constructor returns before the scan ends, so callers must check
		/// IsLoaded or await WaitForLoad before reading the folders.
		/// </summary>
		public ProjectCache(ProjectFileType projType, string[] projectDirs, bool registerForSearch, bool async)
		{
			_projType = projType;
			_projectDirs = projectDirs;

			if (registerForSearch)
			{
				SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, SearchTypeFromProjectType(projType), ""));
				_unregisterSearch = true;
			}

			this.Rebuild(async);
		}

		~ProjectCache()
		{
			Dispose(false);
		}

		#endregion

		public bool IsLoaded()
		{
			return (_cacheBuilder == null) || _cacheBuilder.Finished;
		}

		/// <summary>
		/// If a later Rebuild cancels the pending task, awaiting it throws TaskCanceledException.
		/// </summary>
		public async Task WaitForLoad()
		{
			if (IsLoaded() || _workCompleted == null)
				return;

			await _workCompleted.Task;
		}

		/// <summary>
		/// A running worker is aborted and its pending task canceled first, so two builds never
		/// fill the folders together.
		/// </summary>
		public void Rebuild(bool async)
		{
			if (_cacheBuilder != null)
			{
				_cacheBuilder.Abort();
				_cacheBuilder = null;
				_workCompleted?.TrySetCanceled();
			}

			if (async)
			{
				_cacheBuilder = new CacheBuilder(this);
				_workCompleted = new TaskCompletionSource<bool>();
				_cacheBuilder.Start();
				_cacheBuilder.WorkFinished += () =>
				{
					_workCompleted.SetResult(true);
				};
			}
			else
			{
				// This path leaves _cacheBuilder null, so IsLoaded is true once the scan returns.
				Rebuild();
			}
		}

		/// <summary>
		/// Ignored while loading. Null selects the all-projects folder; any other folder, the
		/// recent folder included, becomes the search root as given.
		/// </summary>
		public void SetSearchRoot(DataFolder folder)
		{
			if (!IsLoaded())
				return;

			if (folder == null || folder == _allProjectsFolder)
			{
				_searchRoot = _allProjectsFolder;
				return;
			}

			else if (folder == _recentProjectsFolder)
			{
				_searchRoot = _recentProjectsFolder;
			}

			_searchRoot = folder;
		}

		/// <summary>
		/// Returns null when the file cannot be opened for reading. Properties and page count are
		/// read before Close; the count goes to the virtual AddProject, which the base version
		/// ignores.
		/// </summary>
		public ProjectCacheRecord AddProject(string project)
		{
			MpsManager mpManager = new MpsManager();
			if (!mpManager.Open(project, FileAccess.Read))
				return null;

			ProjectCacheRecord projRec = new ProjectCacheRecord(project, Path.GetFileNameWithoutExtension(project), mpManager.RootProject.Properties.Clone());
			int pageCount = mpManager.GetTotalNumPages();

			mpManager.Close();

			AddProject(projRec, pageCount);
			
			return projRec;
		}

		/// <summary>
		/// Returns false and keeps the old tree when no directories are set. Otherwise it replaces
		/// all three folders, which also empties the recent folder and resets the search root to
		/// the root, not to the all-projects folder; directories that do not exist are skipped.
		/// </summary>
		protected virtual bool Rebuild()
		{
			if (_projectDirs == null || _projectDirs.Length == 0)
				return false;

			_rootFolder = new DataFolder("Root");
			string allProjName;
			if (_projType == ProjectFileType.ProjectTemplate)
				allProjName = "All Templates";
			else if (_projType == ProjectFileType.Gadget)
				allProjName = "All Gadgets";
			else
				allProjName = "All Projects";
			_allProjectsFolder = new DataFolder(allProjName);
			_recentProjectsFolder = new DataFolder("Recent");
			_searchRoot = _rootFolder;
			foreach (string dir in _projectDirs)
			{
				if (Directory.Exists(dir))
				{
					AddProjects(dir, true);
				}
			}

			return true;
		}

		/// <summary>
		/// Subclasses can override this to use numPages.
		/// </summary>
		protected virtual void AddProject(ProjectCacheRecord projRec, int numPages)
		{
			AddProject(projRec, _allProjectsFolder, _rootFolder);
		}

		/// <summary>
		/// A record always goes into the all-projects folder once, then into one folder path per
		/// category. For example, categories "Sports\Ball" and "Sports" create root/Sports/Ball
		/// when missing and add the record to both root/Sports/Ball and root/Sports. A record with
		/// no categories goes into the root.
		/// </summary>
		protected void AddProject(ProjectCacheRecord projRec, DataFolder allProjectsFolder, DataFolder rootFolder)
		{
			if (projRec == null || allProjectsFolder == null || rootFolder == null)
				return;

			string[] catsList = projRec.PropertyList.GetCategories();
			allProjectsFolder.Add(projRec);

			if (catsList == null || catsList.Length == 0)
			{
				rootFolder.Add(projRec);
				return;
			}

			for (int i = 0; i < catsList.Length; i++)
			{
				string[] tmpCatsList = catsList[i].Split(new string[]{"\\"}, StringSplitOptions.None);

				if (tmpCatsList == null || tmpCatsList.Length == 0)
					continue;

				DataFolder catFolder = rootFolder;

				foreach (string cat in tmpCatsList)
				{
					DataFolder tmpFolder = catFolder.GetFolder(cat);
					if (tmpFolder != null)
					{
						catFolder = tmpFolder;
					}
					else
					{
						tmpFolder = new DataFolder(cat);
						catFolder.Add(tmpFolder);
						catFolder = tmpFolder;
					}
				}

				if (catFolder != null)
					catFolder.Add(projRec);
			}
		}

		/// <summary>
		/// Project types with no match here fall back to the Project extension.
		/// </summary>
		protected virtual string GetProjectExtension()
		{
			FileType fileType = FileType.Project;

			if (_projType == ProjectFileType.Project)
				fileType = FileType.Project;
			else if (_projType == ProjectFileType.ProjectTemplate)
				fileType = FileType.ProjectTemplate;
			else if (_projType == ProjectFileType.Gadget)
				fileType = FileType.Gadget;

			return FileExtensionManager.GetDefaultExtension(fileType);
		}

		public TagRefType GetTagRefType()
		{
			return TagRefType.ProjectTag;
		}

		/// <summary>
		/// Returns null while loading, so callers cannot browse a half-built tree.
		/// </summary>
		public object GetRootDirectory()
		{
			if (!IsLoaded() || _searchRoot == null)
				return null;
			return _searchRoot;
		}

		public void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
		{
			if (!IsLoaded() || _searchRoot == null)
				return;

			GetMatches(_searchRoot, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
		}

		/// <summary>
		/// Lists the children of startDir, or of the search root when startDir is not a DataFolder.
		/// It recurses into subfolders only when both getFiles and recurseFiles are true. Projects
		/// are added with a duplicate check because one project can sit in several folders.
		/// </summary>
		public void GetDirectories(List<SearchResult> resultList, object startDir, bool getFiles, bool recurseFiles, Comparison<SearchResult> CompareResults)
		{
			if (!IsLoaded())
				return;

			DataFolder rootFolder = startDir as DataFolder;
			if (rootFolder == null)
			{
				rootFolder = _searchRoot;
				if (rootFolder == null)
					return;
			}

			foreach (DataRecord record in rootFolder)
			{
				if (record.IsFolder)
				{
					AddFolder(resultList, record, CompareResults);

					if (getFiles && recurseFiles)
						GetDirectories(resultList, record, getFiles, recurseFiles, CompareResults);
				}
				else if (getFiles)
				{
					ProjectCacheRecord pcacheRecord = record as ProjectCacheRecord;
					if (pcacheRecord != null)
						AddProject(resultList, pcacheRecord, CompareResults);
				}

			}

		}

		/// <summary>
		/// Depth-first: a directory's own files are added before its subdirectories.
		/// Directory.GetDirectories throws when a directory cannot be read, and nothing here
		/// catches it.
		/// </summary>
		private void AddProjects(string directory, bool recurse)
		{
			if (String.IsNullOrEmpty(directory))
				return;

			AddProjects(directory);

			if (!recurse)
				return;

			foreach (string dir in Directory.GetDirectories(directory))
			{
				AddProjects(dir, recurse);
			}
		}

		/// <summary>
		/// An extension such as ".ext" becomes the pattern "*.ext". Files that fail to open are
		/// skipped because AddProject returns null for them.
		/// </summary>
		private void AddProjects(string directory)
		{
			if (String.IsNullOrEmpty(directory))
				return;

			string ext = GetProjectExtension();
			if (String.IsNullOrEmpty(ext))
				return;

			ext = ext.Insert(0, "*");

			string[] projArray = Directory.GetFiles(directory, ext);

			if (projArray == null || projArray.Length == 0)
				return;

			foreach (string project in projArray)
			{
				AddProject(project);
			}
		}

		private void AddProject(List<SearchResult> resultList, ProjectCacheRecord projRec, Comparison<SearchResult> CompareResults)
		{
			AddResult(resultList, projRec, projRec.FriendlyName, false, true, CompareResults);
		}

		private void AddFolder(List<SearchResult> resultList, DataRecord record, Comparison<SearchResult> CompareResults)
		{
			AddResult(resultList, record, record.Name, true, false, CompareResults);
		}

		/// <summary>
		/// Browse results are tagged CurrentTagMatch, while search results use NameMatch.
		/// </summary>
		private void AddResult(List<SearchResult> resultList, DataRecord record, string bestName, bool isFolder, bool checkDups, Comparison<SearchResult> CompareResults)
		{
			SearchResult result = new SearchResult(record, isFolder ? SearchResultType.Folder : SearchResultType.Project);
			result.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
			result.BestString = bestName;
			result.ID = record.RecordID.ToString();
			SearchHelper.AddResult(resultList, result, checkDups, CompareResults);
		}

		/// <summary>
		/// Each folder is offered as a match itself, then its contents are searched. A project is
		/// visited once per folder that holds it, and the duplicate check in TryAddResult keeps
		/// only one result. Records that are neither folders nor projects are ignored.
		/// </summary>
		private void GetMatches(DataFolder folder, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
		{
			if (folder == null)
				return;

			foreach (DataRecord record in folder)
			{
				string name = record.Name.ToLower();

				if (record is ProjectCacheRecord)
				{
					TryAddResult(record, SearchResultType.Project, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
				}
				else if (record is DataFolder)
				{
					TryAddResult(record, SearchResultType.Folder, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
					GetMatches((DataFolder) record, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
				}
			}

		}

		/// <summary>
		/// Folders match on their lowercased name alone. Projects also match through their property
		/// list, and they show their friendly name. Only project results are added with a duplicate
		/// check, as one project can sit in several category folders.
		/// </summary>
		private void TryAddResult(DataRecord record, SearchResultType type, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
		{
			if (record == null)
				return;

			string name = record.Name.ToLower();
			bool rslt = false;
			ProjectCacheRecord projRecord = record as ProjectCacheRecord;

			string bestName = record.Name;

			if (projRecord == null)
			{
				rslt = IsSearchMatch(name, searchEntry);
			}

			else
			{
				rslt = SearchHelper.IsFolderRecordMatch(name, projRecord.PropertyList, searchEntry, IsSearchMatch);
				bestName = projRecord.FriendlyName;
			}

			if (rslt)
			{
				SearchResult result = new SearchResult(record, type);
				result.ResultOrigin = ResultOriginEnum.NameMatch;
				result.BestString = bestName;
				// The score receives both the lowercased name used for matching and the name as
				// stored.
				result.MatchScore = ScoreText(name, record.Name, searchEntry.SearchTerm, searchEntry.LiteralSearchTerm);
				SearchHelper.AddResult(resultList, result, (type == SearchResultType.Project) ? true : false, CompareResults);
			}
		}


		/// <summary>
		/// Unknown types map to Project, so registering and unregistering always use the same
		/// search type for a given cache.
		/// </summary>
		private SearchType SearchTypeFromProjectType (ProjectFileType type)
		{
			switch (type)
			{
				case ProjectFileType.Gadget:
					return SearchType.Gadget;

				case ProjectFileType.ProjectTemplate:
					return SearchType.ProjectTemplate;

				case ProjectFileType.Project:
				default:
					return SearchType.Project;
			}
		}

		#region IDisposable implementation

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Managed cleanup runs only when disposing is true; the finalizer path only marks the
		/// object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (_cacheBuilder != null)
					{
						_cacheBuilder.Abort(); 
						_cacheBuilder = null;
					}

					if (_unregisterSearch)
					{
						SearchHelper.UnRegisterAvailableSearchProvider(SearchTypeFromProjectType(_projType));
						_unregisterSearch = false;
					}
				}
			}
			_disposed = true;
		}     
		#endregion

		/// <summary>
		/// Entries land in the recent folder, which is created if no build has made one yet. A
		/// later Rebuild replaces that folder, so entries added before the build finishes are lost.
		/// </summary>
		public void AddRecentProjects(RecentFileList recentTemplates)
		{
			if (_recentProjectsFolder == null)
				_recentProjectsFolder = new DataFolder("Recent");

			foreach(string project in recentTemplates)
			{
				MpsManager mpManager = new MpsManager();
				if (!mpManager.Open(project, FileAccess.Read))
					continue;

				ProjectCacheRecord projRec = new ProjectCacheRecord(project, Path.GetFileNameWithoutExtension(project), mpManager.RootProject.Properties.Clone());
				mpManager.GetTotalNumPages();
				mpManager.Close();
				_recentProjectsFolder.Add(projRec);
			}
		}

		/// <summary>
		/// The blank record has no categories, so it goes into the all-projects folder and the
		/// root. Before any build these folders are null, and the call adds nothing.
		/// </summary>
		public void AddBlankProject()
		{
			ContentPropertyList propList = new ContentPropertyList();
			
			ProjectCacheRecord projRec = new ProjectCacheRecord("Blank", "Blank", propList);
			AddProject(projRec, _allProjectsFolder, _rootFolder);
		}

		/// <summary>
		/// Rebuild runs on this worker's thread, so the folder fields are replaced while IsLoaded
		/// still reports false.
		/// </summary>
		private class CacheBuilder : Worker
		{
			#region Private Vars
			private ProjectCache _projCache;

			#endregion

			#region Constructor

			public CacheBuilder(ProjectCache projCache) : base (System.Threading.ThreadPriority.Normal)
			{
				_projCache = projCache;
			}

			#endregion

			#region Public methods

			protected override void DoWork()
			{
				_projCache.Rebuild();

				base.DoWork();
			}

			#endregion
		}
	}
}
