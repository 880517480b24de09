using System;

namespace Snap.Core.Atlas
{
    /// <summary>
    /// Base exception for the Atlas library.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class AtlasLibraryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryException"/> class.
        /// </summary>
        public AtlasLibraryException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public AtlasLibraryException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="e">The exception.</param>
        public AtlasLibraryException(string message, Exception e) : base(message, e) { }
    }

    /// <summary>
    /// Thrown when trying to connect to the atlas library, usually to retrieve the library listing, but the user
    /// is not logged in.
    /// </summary>
    /// <seealso cref="Snap.Core.Atlas.AtlasLibraryException" />
    public class AtlasLibraryNotLoggedInException : AtlasLibraryException
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryNotLoggedInException" /> class.
        /// </summary>
        public AtlasLibraryNotLoggedInException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryNotLoggedInException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public AtlasLibraryNotLoggedInException(string message) : base(message) { }
    }


    /// <summary>
    /// Thrown when download link request return an error message indicating the iItem is not found.
    /// </summary>
    public class AtlasLibraryItemNotFoundException : AtlasLibraryException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryItemNotFoundException" /> class.
        /// </summary>
        public AtlasLibraryItemNotFoundException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryItemNotFoundException" /> class.
        /// </summary>
        /// <param name="message">The message to return in the exception.</param>
        public AtlasLibraryItemNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception for getting an exception while downloading and extracting the activity zipt file.
    /// </summary>
    public class AtlasLibraryActivityDownloadException : AtlasLibraryException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryActivityDownloadException" /> class.
        /// </summary>
        public AtlasLibraryActivityDownloadException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasLibraryActivityDownloadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="e">The exception.</param>
        public AtlasLibraryActivityDownloadException(string message, Exception e) : base(message, e) { }
    }
}
