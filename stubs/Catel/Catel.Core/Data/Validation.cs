// Stands in for Catel (Catel.Data validation results and context): what ModelBase.Validate collects.
namespace Catel.Data
{
    using System.Collections.Generic;
    using System.Linq;

    public enum ValidationResultType
    {
        Warning,
        Error,
    }

    public interface IValidationResult
    {
        ValidationResultType ValidationResultType { get; }
        string Message { get; set; }
    }

    public interface IFieldValidationResult : IValidationResult
    {
        string PropertyName { get; }
    }

    public interface IBusinessRuleValidationResult : IValidationResult
    {
    }

    public abstract class ValidationResult : IValidationResult
    {
        protected ValidationResult(ValidationResultType validationResultType, string message)
        {
            ValidationResultType = validationResultType;
            Message = message;
        }

        public ValidationResultType ValidationResultType { get; }
        public string Message { get; set; }
    }

    public class FieldValidationResult : ValidationResult, IFieldValidationResult
    {
        public FieldValidationResult(string propertyName, ValidationResultType validationResultType, string message)
            : base(validationResultType, message)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        public static FieldValidationResult CreateError(string propertyName, string message, params object[] args) =>
            new FieldValidationResult(propertyName, ValidationResultType.Error, args.Length == 0 ? message : string.Format(message, args));

        public static FieldValidationResult CreateError<TProperty>(System.Linq.Expressions.Expression<System.Func<TProperty>> propertyExpression, string message, params object[] args) =>
            CreateError(((System.Linq.Expressions.MemberExpression)propertyExpression.Body).Member.Name, message, args);

        public static FieldValidationResult CreateError(PropertyData property, string message, params object[] args) => CreateError(property.Name, message, args);

        public static FieldValidationResult CreateWarning(string propertyName, string message, params object[] args) =>
            new FieldValidationResult(propertyName, ValidationResultType.Warning, args.Length == 0 ? message : string.Format(message, args));
    }

    public class BusinessRuleValidationResult : ValidationResult, IBusinessRuleValidationResult
    {
        public BusinessRuleValidationResult(ValidationResultType validationResultType, string message)
            : base(validationResultType, message)
        {
        }

        public static BusinessRuleValidationResult CreateError(string message, params object[] args) =>
            new BusinessRuleValidationResult(ValidationResultType.Error, args.Length == 0 ? message : string.Format(message, args));

        public static BusinessRuleValidationResult CreateWarning(string message, params object[] args) =>
            new BusinessRuleValidationResult(ValidationResultType.Warning, args.Length == 0 ? message : string.Format(message, args));
    }

    public interface IValidationContext
    {
        bool HasErrors { get; }
        bool HasWarnings { get; }
        int GetErrorCount();
        List<IFieldValidationResult> GetFieldErrors();
        List<IBusinessRuleValidationResult> GetBusinessRuleErrors();
        List<IValidationResult> GetErrors();
    }

    public class ValidationContext : IValidationContext
    {
        private readonly List<IValidationResult> _results = new List<IValidationResult>();

        public bool HasErrors => GetErrors().Count > 0;
        public bool HasWarnings => _results.Any(r => r.ValidationResultType == ValidationResultType.Warning);

        public void Add(IValidationResult result) => _results.Add(result);

        public int GetErrorCount() => GetErrors().Count;

        public List<IValidationResult> GetErrors() => _results.Where(r => r.ValidationResultType == ValidationResultType.Error).ToList();

        public List<IFieldValidationResult> GetFieldErrors() => GetErrors().OfType<IFieldValidationResult>().ToList();

        public List<IBusinessRuleValidationResult> GetBusinessRuleErrors() => GetErrors().OfType<IBusinessRuleValidationResult>().ToList();
    }
}
