using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// This class is used by JavaScript so it should remain simple.
    /// </summary>
    public class HttpRequestConfig
    {
        /// <summary>
        /// Headers, Params, Timeout and ResponseType start as null, and null means the value was
        /// not supplied.
        /// </summary>
        public string Url { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public IDictionary<string, string> Params { get; set; }
        public int? Timeout { get; set; }
        public HttpMethod? Method { get; set; } = HttpMethod.Get;//Required in JavaScript, default here as well.
        public HttpResponseType? ResponseType { get; set; }
    }

    /// <summary>
    /// This class is used by JavaScript so it should remain simple.
    /// </summary>
    public class HttpResponse<T>
    {
        /// <summary>
        /// Data is typed by the caller through T, while the headers come back as a plain string
        /// map.
        /// </summary>
        public int Status { get; set; }
        public string StatusText { get; set; }
        public T Data { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }
}
