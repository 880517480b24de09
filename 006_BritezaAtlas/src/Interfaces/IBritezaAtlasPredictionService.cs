/*
 * Asynchronously returns a list of prediction strings for a given context string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasPredictionService
	{
		Task<List<string>> GetPredictionListAsync(string context);
	}
}
