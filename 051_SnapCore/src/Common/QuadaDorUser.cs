/*
 * User record that round-trips through JSON: Serialize writes it, and the string constructor reads
 * it back. Equality and hashing use Email alone, so two records with the same address are equal
 * even when other fields differ.
 */
namespace Snap.Core.Common
{
	using System;
	using Newtonsoft.Json;
	using SQLite.Net;

	public class QuadaDorUser : IEquatable<QuadaDorUser>, ISerializable<string>
	{
		[JsonConstructor]
		public QuadaDorUser(int userId, string username, string email, string firstName, string lastName, DateTime lastLogin)
		{
			UserId = userId;
			Username = username;
			Email = email;
			FirstName = firstName;
			LastName = lastName;
			LastLogin = lastLogin;
		}

		public QuadaDorUser(string jsonString)
		{
			// Deserializes through the JsonConstructor into a temporary instance and copies its
			// fields, since a constructor cannot replace this.
			var user = JsonConvert.DeserializeObject<QuadaDorUser>(jsonString);
			UserId = user.UserId;
			Username = user.Username;
			Email = user.Email;
			FirstName = user.FirstName;
			LastName = user.LastName;
			LastLogin = user.LastLogin;
		}

		public int UserId { get; }
		public string Username { get; }
		public string Email { get; }
		public string FirstName { get; }
		public string LastName { get; }
		[JsonProperty("LastLogIn")]public DateTime LastLogin { get; } // My TD supplies the incorrectly-cased field, so we must emulate

		public bool Equals(QuadaDorUser other)
		{
			// The Email comparison is ordinal and case-sensitive, so addresses that differ only in
			// letter case are not equal.
			return Email.Equals(other.Email);
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}

		public override bool Equals(object obj)
		{
			return obj is QuadaDorUser other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Email.GetHashCode();
		}
	}
}
