using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// The kinds of language support available.
    /// </summary>
    [Flags]
    public enum LanguageSupport
    {
        /// <summary>
        /// No language support.
        /// </summary>
        None = 0,

        /// <summary>
        /// SwiftKey prediction.
        /// </summary>
        SwiftKey = 1,

        /// <summary>
        /// Language model.
        /// </summary>
        LanguageModel = 2,

        /// <summary>
        /// All kinds of support.
        /// </summary>
        All = 3
    }
}
