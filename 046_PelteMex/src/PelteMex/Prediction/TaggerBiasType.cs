namespace PelteMex.Prediction
{
    /// <summary>
    /// How the tagger weighs seeing a word under a class (see Tagger.GetBias). Dummy stands for
    /// the tagger's normal bias type.
    /// </summary>
    public enum TaggerBiasType
    {
        None,
        Dummy,
        PWGLinear,
        PWGLazyLinear,
        PWGTrilevel,
        PWGLazyTrilevel
    }
}
