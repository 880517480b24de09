/*
 * Immutable data shapes exchanged with the account service as JSON: login replies, application and
 * activity links, store purchases, products and prices, and page-set share requests. Each is
 * filled through a JsonConstructor, with JsonProperty names bridging the service's field names and
 * the C# names. Several constructors derive extra values from the raw strings, such as building
 * Uri objects or parsing an action name into ShareActions. A malformed value therefore throws
 * during deserialization.
 */
namespace Snap.Core.Common
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// Reply of a login call. ExpiresOn, read from the .expires field, decides whether
	/// QuadaDorLoginToken still counts as logged in.
	/// </summary>
	public class UserLoginInfo
	{
		[JsonConstructor]

		public UserLoginInfo(string accessToken, string tokenType, int expiresIn, string userName, string email, int userId, Guid sub, string issuedOn, DateTime expiresOn)
		{
			AccessToken = accessToken;
			TokenType = tokenType;
			ExpiresIn = expiresIn;
			UserName = userName;
			UserId = userId;
			Sub = sub;
			Email = email;
			IssuedOn = issuedOn;
			ExpiresOn = expiresOn;
		}

		/// <summary>
		/// Json.NET matches each constructor parameter to the property of the same name and reads
		/// it from that property's JSON name; for example, accessToken is read from access_token.
		/// </summary>
		[JsonProperty("access_token")] public string AccessToken { get; }
		[JsonProperty("token_type")] public string TokenType { get; }
		[JsonProperty("expires_in")] public int ExpiresIn { get; }
		public string UserName { get; }
		public int UserId { get; }
		public Guid Sub { get; }
		public string Email { get; }
		[JsonProperty(".issued")] public string IssuedOn { get; }
		[JsonProperty(".expires")] public DateTime ExpiresOn { get; }
	}

	public class ApplicationUri
	{
		[JsonConstructor]
		public ApplicationUri(string title, string uriString, string category, string deprecatedVersion,
			string operatingSystem, string thumbnailUriString)
		{
			Title = title;
			UriString = uriString;
			Category = category;
			DeprecatedVersion = deprecatedVersion;
			OperatingSystem = operatingSystem;
			ThumbnailUriString = thumbnailUriString;

			// An empty or missing url leaves Uri null. Any other value must be an absolute URI, or
			// the constructor throws while deserializing.
			if(!string.IsNullOrEmpty(UriString))
				Uri = new Uri(uriString);

			if(!string.IsNullOrEmpty(ThumbnailUriString))
				ThumbnailUri = new Uri(ThumbnailUriString);
		}

		public string Title { get; }
		[JsonProperty("url")] public string UriString { get; }
		public Uri Uri { get; }
		public string Category { get; }
		public string DeprecatedVersion { get; }
		public string OperatingSystem { get; }
		[JsonProperty("thumbnailurl")] public string ThumbnailUriString { get; }
		public Uri ThumbnailUri { get; }

		/// <summary>
		/// Two links are equal when Title and UriString match by ordinal comparison. Category,
		/// operating system and thumbnail are ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(!(obj is ApplicationUri o))
			{
				return false;
			}

			return Title.Equals(o.Title) && UriString.Equals(o.UriString);
		}

		public override int GetHashCode()
		{
			// Combines the same two fields as Equals using XOR, so equal links always share a
			// hash.
			return Title.GetHashCode() ^ UriString.GetHashCode();
		}
	}

	public class StudentCenterActivity
	{
		[JsonConstructor]
		public StudentCenterActivity(string title,  string thumbnailUriString)
		{
			Title = title;
			ThumbnailUriString = thumbnailUriString;
			// An empty or missing thumbnail leaves ThumbnailUri null, while a malformed one
			// throws while deserializing.
			if(!string.IsNullOrEmpty(ThumbnailUriString))
				ThumbnailUri = new Uri(thumbnailUriString);
		}

		public string Title { get; }
		[JsonProperty("thumbnail")]public string ThumbnailUriString { get; }
		[JsonIgnore]public Uri ThumbnailUri { get; }
	}

	/// <summary>
	/// Purchased product ids for one device serial number, read from the serialNumber and purchases
	/// fields.
	/// </summary>
	public class StorePurchases
	{
		[JsonConstructor]
		public StorePurchases(string serialNumber, IReadOnlyList<string> purchasedProductIds)
		{
			SerialNumber = serialNumber;
			PurchasedProductIds = purchasedProductIds;
		}

		[JsonProperty("serialNumber")] public string SerialNumber { get; }
		[JsonProperty("purchases")] public IReadOnlyList<string> PurchasedProductIds { get; }
	}

	public class QuadaDorStoreRequestBody
	{
		[JsonConstructor]
		public QuadaDorStoreRequestBody(IEnumerable<string> productIds, string countryCode)
		{
			// ToArray copies the ids, so later changes to the caller's sequence don't reach the
			// body. A null sequence throws ArgumentNullException.
			ProductIds = productIds.ToArray();
			CountryCode = countryCode;
		}

		[JsonProperty("productIds")] public string[] ProductIds { get; }
		[JsonProperty("countryCode")] public string CountryCode { get; }
	}

	// This class defines the products a device uses after its data has been imported into myTD.
	public class QuadaDorStoreMigratedProductInfo
	{
		[JsonConstructor]
		public QuadaDorStoreMigratedProductInfo(IEnumerable<string> purchasedProductIds, string deviceId, string windowsStoreDeviceId, string legacyDeviceId, string emailAddress)
		{
			// As in the request body, the ids are copied into an array at construction.
			PurchasedProductIds = purchasedProductIds.ToArray();
			DeviceId = deviceId;
			WindowsStoreDeviceId = windowsStoreDeviceId;
			LegacyDeviceId = legacyDeviceId;
			EmailAddress = emailAddress;
		}

		[JsonProperty("productIds")] public string[] PurchasedProductIds { get; }
		[JsonProperty("deviceId")] public string DeviceId { get; }
		[JsonProperty("windowsStoreDeviceId")] public string WindowsStoreDeviceId { get; }
		[JsonProperty("legacyDeviceId")] public string LegacyDeviceId { get; }
		[JsonProperty("email")] public string EmailAddress { get; }
	}

	/// <summary>
	/// Price and DisplayPrice stay as the strings received; nothing here parses them as numbers.
	/// </summary>
	public class QuadaDorStorePrice
	{
		[JsonConstructor]
		public QuadaDorStorePrice(string country, string currency, string price, string display)
		{
			Country = country;
			Currency = currency;
			Price = price;
			DisplayPrice = display;
		}

		[JsonProperty("country")] public string Country { get; }
		[JsonProperty("currency")] public string Currency { get; }
		[JsonProperty("price")]public string Price { get; }
		[JsonProperty("display")] public string DisplayPrice { get; }
	}

	public class QuadaDorStoreProduct
	{
		[JsonConstructor]
		public QuadaDorStoreProduct(string fastspringId, string qlmId, string name, string description, string locale, string storeUriString, string imageUriString, QuadaDorStorePrice price)
		{
			FastspringId = fastspringId;
			QlmId = qlmId;
			Name = name;
			Description = description;
			Locale = locale;
			StoreUriString = storeUriString;

			// Store and image links follow the same rule as ApplicationUri: an empty value leaves
			// the Uri null, and anything else must be absolute.
			if(!string.IsNullOrEmpty(StoreUriString))
				StoreUri = new Uri(StoreUriString);

			ImageUriString = imageUriString;

			if(!string.IsNullOrEmpty(ImageUriString))
				ImageUri = new Uri(ImageUriString);

			Price = price;
		}

		[JsonProperty("fastspringId")] public string FastspringId { get; }
		[JsonProperty("qlmId")] public string QlmId { get; }
		[JsonProperty("name")] public string Name { get; }
		[JsonProperty("description")] public string Description { get; }
		[JsonProperty("locale")] public string Locale { get; }
		[JsonProperty("storeUrl")] public string StoreUriString { get; }
		/// <summary>
		/// The Uri properties are JsonIgnore, so only the string forms are written back out.
		/// </summary>
		[JsonIgnore] public Uri StoreUri { get; }
		[JsonProperty("imageUrl")] public string ImageUriString { get; }
		[JsonIgnore] public Uri ImageUri { get; }
		[JsonProperty("price")] public QuadaDorStorePrice Price { get; }
	}

	public class QuadaDorStoreProductRequestResult
	{
		/// <summary>
		/// Renames on the way in: the service's products become ValidProducts and missingProducts
		/// become InvalidProducts.
		/// </summary>
		[JsonConstructor]
		public QuadaDorStoreProductRequestResult(IReadOnlyList<QuadaDorStoreProduct> products, IReadOnlyList<string> missingProducts)
		{
			ValidProducts = products;
			InvalidProducts = missingProducts;
		}

		[JsonProperty("products")] public IReadOnlyList<QuadaDorStoreProduct> ValidProducts { get; }
		[JsonProperty("missingProducts")] public IReadOnlyList<string> InvalidProducts { get; }
	}

	/// <summary>
	/// Request body for sharing a page set with a list of email addresses.
	/// </summary>
	public class ShareRequestsDescriptor
	{
		[JsonConstructor]
		public ShareRequestsDescriptor(string pageSetId, IEnumerable<string> emails, ShareActions shareActionType)
		{
			Id = pageSetId;
			Emails = emails;
			Action = shareActionType;
			// The action is sent as its enum member name through ActionString, while Action itself
			// is skipped by JSON.
			ActionString = Action.ToString();
		}

		[JsonProperty("id")]
		public string Id { get; }
		[JsonProperty("emails")]
		public IEnumerable<string> Emails { get; }
		[JsonProperty("shareActionType")]
		public string ActionString { get; }
		[JsonIgnore]
		public ShareActions Action { get; }
	}

	public class ShareRequest
	{
		[JsonConstructor]
		public ShareRequest(int pageSetShareRequestId, string pageSetId, string documentId, long sharedByUserId, long sharedToUserId,
			DateTime dateSharedUtc, string shareToUsername, string shareToUserEmail, string shareFromUsername, string shareFromUserEmail,
			string title, string description, int productId, string product, string extention, string actionString)
		{
			PageSetShareRequestId = pageSetShareRequestId;
			PageSetId = pageSetId;
			DocumentId = documentId;
			SharedByUserId = sharedByUserId;
			SharedToUserId = sharedToUserId;
			DateSharedUtc = dateSharedUtc;
			ShareToUsername = shareToUsername;
			ShareToUserEmail = shareToUserEmail;
			ShareFromUsername = shareFromUsername;
			ShareFromUserEmail = shareFromUserEmail;
			Title = title;
			Description = description;
			ProductId = productId;
			Product = product;
			FileExtension = extention;
			ActionString = actionString;
			// Enum.Parse here is case-sensitive. It throws when ActionString is null or names no
			// ShareActions member, which stops deserialization of the whole request.
			Action = (ShareActions) Enum.Parse(typeof(ShareActions), ActionString);
		}

		/// <summary>
		/// Pageset and extention are the service's own spellings, and the JsonProperty names must
		/// keep them for the fields to bind.
		/// </summary>
		[JsonProperty("PagesetShareRequestId")] public int PageSetShareRequestId { get; }
		[JsonProperty("PagesetId")] public string PageSetId { get; }
		public string DocumentId { get; }
		public long SharedByUserId { get; }
		public long SharedToUserId { get; }
		public DateTime DateSharedUtc { get; }
		public string ShareToUserEmail { get; }
		public string ShareFromUsername { get; }
		public string ShareFromUserEmail { get; }
		public string ShareToUsername { get; }
		public string Title { get; }
		public string Description { get; }
		public int ProductId { get; }
		public string Product { get; }
		[JsonProperty("extention")] public string FileExtension { get; }
		[JsonProperty("Action")] public string ActionString { get; }
		[JsonIgnore] public ShareActions Action { get; }
	}

	/// <summary>
	/// Outcome of a share call: the service's lists of successes and failures.
	/// </summary>
	public class ShareRequestResult
	{
		[JsonConstructor]
		public ShareRequestResult(List<string> successes, List<string> failures)
		{
			Successes = successes;
			Failures = failures;
		}

		[JsonProperty("successes")]public List<string> Successes { get; }
		[JsonProperty("failures")]public List<string> Failures { get; }
	}
}
