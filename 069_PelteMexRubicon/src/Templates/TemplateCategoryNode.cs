/*
 * A tree node for template categories: a name plus its child nodes.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Templates
{
	public class TemplateCategoryNode
	{
		public string Name { get; set; }
		public IEnumerable<TemplateCategoryNode> Children { get; set; }
	}
}
