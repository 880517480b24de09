/*
 * Loads an inflection predictor model from a directory by reading the graph file's bytes and the
 * JSON encoder map, then passing both to TFInflectionPredictorModel.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.TFInflectionPredictor
{
    public static class DeepInflectionPredictorFactory
    {
        public static IDeepInflectionPredictorModel FactoryDeepInflectionPredictorModel(string modelResourceDirectory)
        {
            try
            {
                var graphPath = Path.Combine(modelResourceDirectory, "graph.pb");
                var encoderPath = Path.Combine(modelResourceDirectory, "encoder.json");

                // Both files are required, so if either is missing, null is returned before
                // anything is read.
                if (!File.Exists(graphPath) || !File.Exists(encoderPath))
                {
                    return null;
                }

                var graph = File.ReadAllBytes(graphPath);
                
                Dictionary<string, List<string>> encoder;
                using (var fs = File.OpenRead(encoderPath))
                using (var sr = new StreamReader(fs))
                using (var reader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    encoder = serializer.Deserialize<Dictionary<string, List<string>>>(reader);
                }

                return new TFInflectionPredictorModel(graph, encoder);

            }
            catch
            {
                // Any failure while reading, parsing or building the model also returns null, so
                // callers must check the result rather than catch an exception.
                return null;
            }
        }
    }


}
