namespace FireFormValidations
{
    /// <summary>The outcome of one validation rule on one field.</summary>
    public class ValidatorResult
    {
        public ValidatorResult(bool isValid, string message, string field)
        {
            IsValid = isValid;
            Message = message;
            Field = field;
        }

        public bool IsValid { get; }

        public string Message { get; }

        public string Field { get; }
    }
}
