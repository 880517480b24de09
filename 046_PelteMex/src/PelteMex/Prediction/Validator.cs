namespace PelteMex.Prediction
{
    /// <summary>
    /// Lets through only the words that the validation delegate accepts; the score is left as
    /// it is.
    /// </summary>
    public class Validator
    {
        private readonly SimpleValidationDelegate _validation;

        public Validator(SimpleValidationDelegate validation)
        {
            _validation = validation;
        }

        public bool IsValid(LexItem item, ref double score)
        {
            return _validation(item.Text);
        }
    }
}
