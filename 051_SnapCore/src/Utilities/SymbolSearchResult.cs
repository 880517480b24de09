using System;
using System.Collections.Generic;
using Snap.Core.Common;

namespace Snap.Core.Utilities;

/// <summary>
///     Encapsulates a symbol search result
/// </summary>
public class SymbolSearchResult
{
    /// <summary>
    /// Not reachable from outside, so every instance comes from a public constructor that checks
    /// its payload for null.
    /// </summary>
    private SymbolSearchResult()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="SymbolSearchResult" /> class.
    /// </summary>
    /// <param name="searchTerm">The search term</param>
    /// <param name="results">The search result</param>
    public SymbolSearchResult(string? searchTerm, IReadOnlyList<SymbolLibrarySearchResult> results)
    {
        SearchTerm = searchTerm;
        // Each public constructor sets exactly one payload: the library list, the web result, or
        // the exception. The other two stay null, so callers tell the kind apart by which one is
        // non-null.
        LibrarySymbolSearchResults = results ?? throw new ArgumentNullException(nameof(results));
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="SymbolSearchResult" /> class.
    /// </summary>
    /// <param name="searchTerm">The search term</param>
    /// <param name="result">The search result</param>
    public SymbolSearchResult(string searchTerm, QuadaDorWebImageSearchResult result)
    {
        // Here the search term is declared non-nullable, unlike in the other two constructors, but
        // it is not checked.
        SearchTerm = searchTerm;
        WebImageSearchResult = result ?? throw new ArgumentNullException(nameof(result));
    }

    /// <summary>
    ///     Create a new instance of <see cref="SymbolSearchResult" /> that encapsulates an exception.
    /// </summary>
    /// <param name="searchTerm">The search term.</param>
    /// <param name="exception">The exception.</param>
    public SymbolSearchResult(string? searchTerm, Exception exception)
    {
        SearchTerm = searchTerm;
        Exception = exception ?? throw new ArgumentNullException(nameof(exception));
    }

    /// <summary>
    ///     Gets the search term
    /// </summary>
    public string? SearchTerm { get; }

    /// <summary>
    ///     Gets the list of found images in the symbol library
    /// </summary>
    public IReadOnlyList<SymbolLibrarySearchResult>? LibrarySymbolSearchResults { get; }

    /// <summary>
    ///     Gets the found web image search result.
    /// </summary>
    public QuadaDorWebImageSearchResult? WebImageSearchResult { get; }

    /// <summary>
    ///     Gets the exception if the search query failed.
    /// </summary>
    public Exception? Exception { get; }
}

/// <summary>
///     Encapsulates a symbol library search result
/// </summary>
public class SymbolLibrarySearchResult
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SymbolLibrarySearchResult" /> class.
    /// </summary>
    /// <param name="image">
    ///     The found image.
    /// </param>
    /// <param name="senseLabel">
    ///     The image sense label.
    /// </param>
    public SymbolLibrarySearchResult(IBritezaImage image, string? senseLabel)
    {
        // Only the sense label is declared nullable; the image is stored as given.
        Image = image;
        SenseLabel = senseLabel;
    }

    /// <summary>
    ///     Gets the found image.
    /// </summary>
    public IBritezaImage Image { get; }

    /// <summary>
    ///     Gets the image sense label.
    /// </summary>
    public string? SenseLabel { get; }
}
