using System;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// The payload of a drag: typed data, and what kinds of media it carries.
    /// </summary>
    public interface IDataObjectHelper
    {
        void AddData<T>(T value);
        SymbolReference ToSymbolRef(ProjectSys.MpsMediaCacheManager mngr);
        bool HasImage();
        bool HasSound();
        bool HasVideo();
        bool HasText();

        /// <summary>
        /// The file of the video carried; null when none is.
        /// </summary>
        string GetVideo();
        bool HasType(Type objType);
        object GetData(Type objType);
        T GetData<T>();
    }
}
