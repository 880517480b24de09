namespace Snap.Core.EntityModel
{
	/// <summary>
	/// A placeholder that is never persisted, standing in a cell for the page it refers to (null
	/// for none) and labelled by a localization key.
	/// </summary>
	public class ReferenceGhostButton : IElement
	{
		public ReferenceGhostButton(Page page, string labelKey)
		{
			Page = page;
			LabelKey = labelKey;
		}

		public Page Page { get; }

		public string LabelKey { get; }

		public ElementType ElementType => ElementType.Transient;
	}
}
