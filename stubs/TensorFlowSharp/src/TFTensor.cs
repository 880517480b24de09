// Plain stand-in for TensorFlowSharp's TFTensor: the TensorFlow runtime is not rebuilt here.
using System;

namespace TensorFlow
{
    /// <summary>
    /// Keeps the managed value it was made from; GetValue hands that value back.
    /// </summary>
    public class TFTensor : IDisposable
    {
        private readonly object _value;

        public TFTensor(float[][][] value)
        {
            _value = value;
        }

        private TFTensor(object value, TFShape shape)
        {
            _value = value;
            Shape = shape;
        }

        public TFShape Shape { get; }

        public static TFTensor FromBuffer(TFShape shape, float[] data, int start, int count)
        {
            var buffer = new float[count];
            Array.Copy(data, start, buffer, 0, count);
            return new TFTensor(buffer, shape);
        }

        public object GetValue(bool jagged = false)
        {
            return _value;
        }

        public void Dispose()
        {
        }
    }
}
