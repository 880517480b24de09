namespace PelteMex.Rubicon.Activities
{
	/// <summary>
	/// How a template's activity is played, as the activity helper reads it from the template's
	/// properties; no value is named by the callers yet.
	/// </summary>
	public enum InteractionType
	{
	}
}
