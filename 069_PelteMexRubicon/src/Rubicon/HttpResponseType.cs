namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// How a script wants the response body; no value is named by the callers yet.
    /// </summary>
    public enum HttpResponseType
    {
    }
}
