namespace FireFormValidations
{
    /// <summary>The outcome of validating one form: its Id, valid or not, and the errors as JSON.</summary>
    public class ValidationResult
    {
        public ValidationResult(long id, bool isValid, string json)
        {
            Id = id;
            IsValid = isValid;
            Json = json;
        }

        public long Id { get; }

        public bool IsValid { get; }

        public string Json { get; }
    }
}
