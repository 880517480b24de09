// Plain stand-in for TensorFlowSharp's TFException: the TensorFlow runtime is not rebuilt here.
using System;

namespace TensorFlow
{
    public class TFException : Exception
    {
        public TFException(string message) : base(message)
        {
        }
    }
}
