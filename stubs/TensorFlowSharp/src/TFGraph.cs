// Plain stand-in for TensorFlowSharp's TFGraph: the TensorFlow runtime is not rebuilt here.
using System;
using System.Collections.Generic;

namespace TensorFlow
{
    /// <summary>
    /// Holds the imported graph definition. Operations are looked up by name; the graph itself is
    /// never evaluated, since there is no TensorFlow runtime in this build.
    /// </summary>
    public class TFGraph : IDisposable
    {
        private readonly Dictionary<string, TFOperation> _operations = new Dictionary<string, TFOperation>();

        public byte[] GraphDef { get; private set; }

        public void Import(byte[] graphDef)
        {
            if (graphDef == null || graphDef.Length == 0)
            {
                throw new TFException("Empty graph definition");
            }

            GraphDef = graphDef;
        }

        public TFOperation this[string name]
        {
            get
            {
                if (GraphDef == null)
                {
                    return null;
                }

                if (!_operations.TryGetValue(name, out var operation))
                {
                    operation = new TFOperation(this, name);
                    _operations[name] = operation;
                }

                return operation;
            }
        }

        public void Dispose()
        {
            GraphDef = null;
            _operations.Clear();
        }
    }
}
