namespace PelteMex.Prediction
{
    /// <summary>
    /// How Tagger.GenerateClassFactor scales a word: None leaves it as it is, Gate passes it whole
    /// when one of its classes is likely enough, Linear adds up the support of its classes (the
    /// name of this last one is shown nowhere; its callers only show None and Gate).
    /// </summary>
    public enum TaggerFactorType
    {
        None,
        Gate,
        Linear
    }
}
