/*
 * Stores drag-and-drop payload objects in a dictionary keyed by type, and answers type queries and
 * lookups from it. The image, sound, video and text checks report false and the video and symbol
 * accessors return null, so data is only reachable through HasType and GetData.
 */
using System;
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Input
{
    public class DataObjectHelper : IDataObjectHelper
    {
        private readonly Dictionary<Type, object> _objects = new Dictionary<Type, object>();

        /// <summary>
        /// The key is the compile-time type T, not the runtime type of value. Adding a second value
        /// under the same T makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void AddData<T>(T value)
        {
            _objects.Add(typeof(T), value);
        }

        public SymbolReference ToSymbolRef(ProjectSys.MpsMediaCacheManager mngr)
        {            
            return null;
        }

        public bool HasImage()
        {
            return false;
        }

        public bool HasSound()
        {
            return false;
        }

        public bool HasVideo()
        {
            return false;
        }

        public bool HasText()
        {
            return false;
        }

        public string GetVideo()
        {
            return null;
        }

        public bool HasType(Type objType)
        {
            return _objects.ContainsKey(objType);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a type that was never added, so
        /// check HasType first.
        /// </summary>
        public object GetData(Type objType)
        {
            return _objects[objType];
        }

        public T GetData<T>()
        {
            return (T)GetData(typeof(T));
        }
    }
}
