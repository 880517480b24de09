/*
 * Two data shapes used by the app. The first is an immutable description of a downloadable
 * package, filled through its JSON constructor. The second is a country record whose settable
 * properties a serializer or caller fills one at a time.
 */
namespace Snap.Core.Common
{
	using System;

	public class DownloadablePackageInfo
	{
		/// <summary>
		/// Json.NET matches each incoming field to the constructor parameter of the same name,
		/// ignoring case. Renaming a parameter stops that field from being read.
		/// </summary>
		[Newtonsoft.Json.JsonConstructor]
		public DownloadablePackageInfo(string id, string title, string description, DateTime dateCreatedUtc, long sizeInBytes, string software, string filename, string userDocumentId, string[] tags, bool isOwner, string owner)
		{
			Id = id;
			Title = title;
			Description = description;
			DateCreatedUtc = dateCreatedUtc;
			SizeInBytes = sizeInBytes;
			Software = software;
			Filename = filename;
			UserDocumentId = userDocumentId;
			Tags = tags;
			IsOwner = isOwner;
			Owner = owner;
		}

		public string Id { get; }
		public string Title { get; }
		public string Description { get; }
		public DateTime DateCreatedUtc { get; }
		public long SizeInBytes { get; }
		public string Software { get; }
		public string Filename { get; }
		public string UserDocumentId { get; }
		public string[] Tags { get; }
		public bool IsOwner { get; }
		public string Owner { get; }
	}
	public class CountryInfo
	{
		/// <summary>
		/// Typed as object, so it keeps whatever value is assigned to it without converting it to a
		/// fixed type.
		/// </summary>
		public object Confidence { get; set; }
		public int GeoNameId { get; set; }
		public bool IsInEuropeanUnion { get; set; }
		public string IsoCode { get; set; }
		public string Name { get; set; }
	}
}
