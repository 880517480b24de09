namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Model keys of the automorphing (predictive inflection) models, as stored per language in the
    /// language settings and passed to the language model's predictive inflector.
    /// </summary>
    public static class AutomorphingModel
    {
        /// <summary>
        /// The SwiftKey inflection predictor, model key 0.
        /// </summary>
        public const int SwiftKey = 0;
    }
}
