using FireFormValidations;

namespace FireFormInterfaces
{
    /// <summary>A form that checks its own fields.</summary>
    public interface IFormValidation
    {
        ValidationResult Validate();
    }
}
