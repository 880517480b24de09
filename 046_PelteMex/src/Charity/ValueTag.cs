namespace Charity
{
    /// <summary>
    /// A tag that carries a text value, such as a symbol's labels under "Legacy:Label\iso". It
    /// remembers whether it changed since the stock data was loaded.
    /// </summary>
    public class ValueTag : Tag
    {
        private string _value;
        private bool _isOutdated;

        public ValueTag(TagCore tagCore, string value)
        {
            TagCore = tagCore;
            _value = value;
        }

        public override string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override bool IsOutdated
        {
            get { return _isOutdated; }
            set { _isOutdated = value; }
        }

        public override Tag CreateReferenceCopy()
        {
            return new ValueTag(TagCore, _value);
        }
    }
}
