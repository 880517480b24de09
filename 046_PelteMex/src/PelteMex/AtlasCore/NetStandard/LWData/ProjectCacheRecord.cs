using PelteMex.Interfaces;
using PelteMex.LWData;
using DataManager;
using ProjectSys;

namespace PelteMex.AtlasCore.NetStandard.LWData
{
	/// <summary>
	/// One cached file. The file path goes to the base record, while the friendly name, properties
	/// and sample flag live here.
	/// </summary>
	public class ProjectCacheRecord : DataRecord
	{
		#region Constructor

		public ProjectCacheRecord()
		{
		}

		/// <summary>
		/// The sample flag defaults to false.
		/// </summary>
		public ProjectCacheRecord(string fileName, string friendlyName, ContentPropertyList propList) : this(fileName, friendlyName, propList, false)
		{
		}

		public ProjectCacheRecord(string fileName, string friendlyName, ContentPropertyList propList, bool isSample) : base(fileName)
		{
			_friendlyName = friendlyName;
			_propList = propList;
			_isSample = isSample;
		}

		#endregion

		#region Public Members

		/// <summary>
		/// friendlyName is the name that is displayed to the user while _name is the file
		/// name as supplied by the file system.
		/// </summary>
		public string FriendlyName
		{
			get
			{
				return _friendlyName;
			}

			set
			{
				_friendlyName = value;
			}
		}

		/// <summary>
		/// Property,value pairs just like metadata. Typically this info is copied from the project's RootProject.Properties.
		/// </summary>
		public ContentPropertyList PropertyList
		{
			get
			{
				return _propList;
			}

			set
			{
				_propList = value;
			}
		}

		public bool IsSample
		{
			get
			{
				return _isSample;
			}

			set
			{
				_isSample = value;
			}
		}

		/// <summary>
		/// Returns false and changes nothing when the source is not a ProjectCacheRecord. The
		/// property list is assigned as is, not cloned, in both copy and clone mode.
		/// </summary>
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			ProjectCacheRecord rec = srcRecord as ProjectCacheRecord;
			if (rec == null)
				return false;

			this._friendlyName = rec._friendlyName;
			this._propList = rec._propList;
			this._isSample = rec._isSample;

			return base.CopyOrClone (srcRecord, bCopy);
		}
		#endregion

		#region Private Vars

		private string _friendlyName;
		private ContentPropertyList _propList;
		private bool _isSample;
		
		#endregion
	}
}
