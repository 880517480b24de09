// Plain stand-in for TensorFlowSharp's TFShape: the TensorFlow runtime is not rebuilt here.
namespace TensorFlow
{
    public class TFShape
    {
        public TFShape(params long[] dimensions)
        {
            Dimensions = dimensions;
        }

        public long[] Dimensions { get; }
    }
}
