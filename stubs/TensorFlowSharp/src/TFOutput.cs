// Plain stand-in for TensorFlowSharp's TFOutput: the TensorFlow runtime is not rebuilt here.
namespace TensorFlow
{
    public struct TFOutput
    {
        public TFOutput(TFOperation operation, int index = 0)
        {
            Operation = operation;
            Index = index;
        }

        public TFOperation Operation { get; }

        public int Index { get; }
    }
}
