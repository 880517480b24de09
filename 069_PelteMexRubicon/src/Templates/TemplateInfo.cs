/*
 * Describes one project template as TemplateService builds it: identity, authoring metadata,
 * categories split on commas, the raw tag string, the ID of the matching sample, and activity
 * flags.
 */
using System.Collections.Generic;
using PelteMex.Rubicon.Activities;

namespace PelteMex.Rubicon.Templates
{
	public class TemplateInfo
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Author { get; set; }
		public string Description { get; set; }
		public IEnumerable<string> Categories { get; set; }
		public string Tags { get; set; }
		public string SampleID { get; set; }
		public bool IsPerformanceEnabled { get; set; }
		public InteractionType InteractionType { get; set; }
	}
}
