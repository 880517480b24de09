using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers
{
	/// <summary>
	/// Reads how an activity is played from the properties of its project or template.
	/// </summary>
	public interface IActivityHelper
	{
		InteractionType GetInteractionType(ContentPropertyList propertyList);
		bool GetIsPerformanceEnabled(ContentPropertyList propertyList);
	}
}
