// Plain stand-in for TensorFlowSharp's TFOperation: the TensorFlow runtime is not rebuilt here.
namespace TensorFlow
{
    public class TFOperation
    {
        internal TFOperation(TFGraph graph, string name)
        {
            Graph = graph;
            Name = name;
        }

        public TFGraph Graph { get; }

        public string Name { get; }

        public TFOutput this[int index] => new TFOutput(this, index);
    }
}
