/*
 * Builds TemplateInfo entries from the template cache once the cache has loaded. The records in
 * the all-projects folder are split into samples and non-samples. Each non-sample becomes a
 * template, with fields read from its property list and its interaction type and performance flag
 * taken from the activity helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.AtlasCore.NetStandard.LWData;
using ProjectSys;

namespace PelteMex.Rubicon.Templates
{
	public class TemplateService
	{
		private readonly TemplateCache _templateCache;
		private readonly IActivityHelper _activityHelper;

		public TemplateService(TemplateCache templateCache, IActivityHelper activityHelper)
		{
			_templateCache = templateCache;
			_activityHelper = activityHelper;
		}

		public async Task<List<TemplateInfo>> GetTemplates()
		{
			var results = new List<TemplateInfo>();

			await _templateCache.WaitForLoad();

			// Returns null, not an empty list, when the cache has no all-projects folder.
			if (_templateCache.AllProjectsFolder == null)
			{
				return null;
			}

			var templateSamples = _templateCache.AllProjectsFolder.FileCollection.Where(x => ((ProjectCacheRecord)x).IsSample);
			foreach (ProjectCacheRecord template in _templateCache.AllProjectsFolder.FileCollection.Where(x => !((ProjectCacheRecord)x).IsSample))
			{
				// Pairing works by substring: the first sample whose Name contains the template's
				// FriendlyName wins. For example, FriendlyName "Quiz" matches "QuizDemo". With no
				// match, SampleID stays null.
				ProjectCacheRecord templateSample = (ProjectCacheRecord)templateSamples.FirstOrDefault(s => s.Name.Contains(template.FriendlyName));
				// Categories are split on commas with no trimming. A missing category property
				// gives an empty sequence.
				results.Add(new TemplateInfo
				{
					Id = template.Name,
					Name = template.FriendlyName,
					Description = template.PropertyList[ContentPropertyList.Type.Description],
					Author = template.PropertyList[ContentPropertyList.Type.Author],
					Tags = template.PropertyList[ContentPropertyList.Type.Tags],
					SampleID = templateSample?.Name,
					InteractionType = _activityHelper.GetInteractionType(template.PropertyList),
					IsPerformanceEnabled = _activityHelper.GetIsPerformanceEnabled(template.PropertyList),
					Categories = template.PropertyList[ContentPropertyList.Type.Category]?.Split(',') ?? Enumerable.Empty<string>()
				});
			}

			return results;
		}
	}
}
