/*
 * Trims exception JSON: of the members declared on System.Exception, only Message is written,
 * while properties added by subclasses, such as Product, are kept.
 */
namespace Snap.Core.Common
{
	using System;
	using System.Reflection;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	public abstract class QuadaDorExceptionContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			// Every other property declared on System.Exception gets a predicate that returns
			// false, so it is left out.
			if(property.DeclaringType == typeof(Exception))
			{
				property.ShouldSerialize = instance =>
				{
					return property.PropertyName == nameof(Exception.Message);
				};
			}

			return property;
		}
	}
}
