// Plain stand-in for TensorFlowSharp's TFSession: the TensorFlow runtime is not rebuilt here.
using System;
using System.Collections.Generic;

namespace TensorFlow
{
    /// <summary>
    /// A session over a graph. Running it needs the TensorFlow runtime, which this build does not
    /// have, so Run always throws TFException.
    /// </summary>
    public class TFSession : IDisposable
    {
        public TFSession(TFGraph graph)
        {
            Graph = graph;
        }

        public TFGraph Graph { get; private set; }

        public Runner GetRunner()
        {
            return new Runner(this);
        }

        public void Dispose()
        {
            Graph = null;
        }

        public class Runner
        {
            private readonly TFSession _session;
            private readonly List<KeyValuePair<TFOutput, TFTensor>> _inputs = new List<KeyValuePair<TFOutput, TFTensor>>();
            private readonly List<TFOutput> _fetches = new List<TFOutput>();

            internal Runner(TFSession session)
            {
                _session = session;
            }

            public Runner AddInput(TFOutput input, TFTensor value)
            {
                _inputs.Add(new KeyValuePair<TFOutput, TFTensor>(input, value));
                return this;
            }

            public Runner Fetch(params TFOutput[] outputs)
            {
                _fetches.AddRange(outputs);
                return this;
            }

            public TFTensor[] Run()
            {
                if (_session.Graph == null)
                {
                    throw new ObjectDisposedException(nameof(TFSession));
                }

                throw new TFException("No TensorFlow runtime is available to run the graph");
            }
        }
    }
}
