// Stands in for Catel (Catel.Data.ModelBase, PropertyData, SavableModelBase<T>): a property bag with
// registered properties, change notification, dirty tracking, validation, edit/cancel and XML save/load.
namespace Catel.Data
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Catel.IoC;
    using Catel.Runtime.Serialization;

    public class PropertyData
    {
        private readonly Func<object> _createDefaultValue;

        internal PropertyData(string name, Type type, Func<object> createDefaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler, bool includeInSerialization)
        {
            Name = name;
            Type = type;
            _createDefaultValue = createDefaultValue;
            PropertyChangedEventHandler = propertyChangedEventHandler;
            IncludeInSerialization = includeInSerialization;
        }

        public string Name { get; }
        public Type Type { get; }
        public bool IncludeInSerialization { get; internal set; }
        internal EventHandler<AdvancedPropertyChangedEventArgs> PropertyChangedEventHandler { get; }

        public object GetDefaultValue()
        {
            var value = _createDefaultValue?.Invoke();
            if (value is null && Type.IsValueType && Nullable.GetUnderlyingType(Type) is null)
            {
                value = Activator.CreateInstance(Type);
            }

            return value;
        }
    }

    /// <summary>
    /// The registered properties of model types.
    /// </summary>
    public class PropertyDataManager
    {
        public static PropertyDataManager Default { get; } = new PropertyDataManager();

        /// <summary>
        /// Builds a new info on every call, whereas Catel keeps one per type.
        /// </summary>
        public CatelTypeInfo GetCatelTypeInfo(Type type) => new CatelTypeInfo(type);
    }

    public class CatelTypeInfo
    {
        public CatelTypeInfo(Type type) => Type = type;

        public Type Type { get; }

        public Dictionary<string, PropertyData> GetCatelProperties() => new Dictionary<string, PropertyData>(ModelBase.GetRegisteredProperties(Type));
    }

    public abstract class ModelBase : ObservableObject, IEditableObject, IDataErrorInfo
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyData>> PropertiesPerType = new ConcurrentDictionary<Type, Dictionary<string, PropertyData>>();

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _fieldErrors = new Dictionary<string, string>();
        private readonly List<string> _businessRuleErrors = new List<string>();
        private Dictionary<string, object> _backup;
        private bool _isDirty;
        private bool _validatedOnce;

        protected ModelBase()
        {
            foreach (var property in GetRegisteredProperties(GetType()).Values)
            {
                _values[property.Name] = property.GetDefaultValue();
                Subscribe(_values[property.Name]);
            }
        }

        [ExcludeFromSerialization]
        public bool IsDirty
        {
            get => _isDirty;
            protected set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged(nameof(IsDirty));
                }
            }
        }

        [ExcludeFromSerialization]
        public bool HasErrors => _fieldErrors.Count > 0 || _businessRuleErrors.Count > 0;

        [ExcludeFromSerialization]
        public IValidationContext ValidationContext
        {
            get
            {
                var context = new ValidationContext();
                foreach (var error in _fieldErrors)
                {
                    context.Add(FieldValidationResult.CreateError(error.Key, error.Value));
                }

                foreach (var error in _businessRuleErrors)
                {
                    context.Add(BusinessRuleValidationResult.CreateError(error));
                }

                return context;
            }
        }

        /// <summary>
        /// When set, property changes do not validate until <see cref="Validate"/> is called with force (the first save).
        /// </summary>
        protected bool DeferValidationUntilFirstSaveCall { get; set; }

        protected bool SuspendValidation { get; set; }

        /// <summary>
        /// When set, the DataAnnotations attributes of the properties are validated too.
        /// </summary>
        protected bool ValidateUsingDataAnnotations { get; set; } = true;

        string IDataErrorInfo.Error => string.Join(Environment.NewLine, _businessRuleErrors);

        string IDataErrorInfo.this[string columnName] => _fieldErrors.TryGetValue(columnName ?? string.Empty, out var error) ? error : string.Empty;

        #region Property registration
        /// <summary>
        /// includeInBackup is ignored by every overload here, so BeginEdit backs up all properties;
        /// in Catel a property registered with it false is left out of the backup.
        /// </summary>
        public static PropertyData RegisterProperty(string name, Type type, object defaultValue = null, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true, bool includeInBackup = true)
        {
            return new PropertyData(name, type, defaultValue is null ? null : () => defaultValue, propertyChangedEventHandler, includeInSerialization);
        }

        public static PropertyData RegisterProperty(string name, Type type, Func<object> createDefaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true, bool includeInBackup = true)
        {
            return new PropertyData(name, type, createDefaultValue, propertyChangedEventHandler, includeInSerialization);
        }

        public static PropertyData RegisterProperty<TValue>(string name, Func<TValue> createDefaultValue = null, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true, bool includeInBackup = true)
        {
            return new PropertyData(name, typeof(TValue), createDefaultValue is null ? null : () => createDefaultValue(), propertyChangedEventHandler, includeInSerialization);
        }

        public static PropertyData RegisterProperty<TValue>(string name, Type type, Func<TValue> createDefaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true, bool includeInBackup = true)
        {
            return new PropertyData(name, type, createDefaultValue is null ? null : () => createDefaultValue(), propertyChangedEventHandler, includeInSerialization);
        }

        public static PropertyData RegisterProperty<TModel, TValue>(string name, Func<TValue> createDefaultValue = null, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true, bool includeInBackup = true)
        {
            return RegisterProperty(name, typeof(TValue), createDefaultValue, propertyChangedEventHandler, includeInSerialization);
        }

        /// <summary>
        /// The registered properties of a type: the static <see cref="PropertyData"/> fields of it and its bases.
        /// </summary>
        internal static Dictionary<string, PropertyData> GetRegisteredProperties(Type type)
        {
            return PropertiesPerType.GetOrAdd(type, t =>
            {
                var result = new Dictionary<string, PropertyData>();
                for (var current = t; current != null && current != typeof(object); current = current.BaseType)
                {
                    foreach (var field in current.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.FieldType == typeof(PropertyData) && field.GetValue(null) is PropertyData data && !result.ContainsKey(data.Name))
                        {
                            var clrProperty = t.GetProperty(data.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (clrProperty?.GetCustomAttribute<ExcludeFromSerializationAttribute>() != null)
                            {
                                data.IncludeInSerialization = false;
                            }

                            result[data.Name] = data;
                        }
                    }
                }

                return result;
            });
        }

        protected override bool IsRegisteredProperty(string propertyName) => GetRegisteredProperties(GetType()).ContainsKey(propertyName ?? string.Empty);
        #endregion

        #region Values
        protected TValue GetValue<TValue>(PropertyData property) => (TValue)GetValue(property);

        protected object GetValue(PropertyData property) => _values.TryGetValue(property.Name, out var value) ? value : null;

        protected internal object GetValue(string propertyName) => _values.TryGetValue(propertyName, out var value) ? value : null;

        protected void SetValue(PropertyData property, object value) => SetValue(property.Name, value);

        protected void SetValue<TValue>(PropertyData property, TValue value) => SetValue(property.Name, value);

        protected void SetValue<TValue>(PropertyData property, TValue value, bool notifyOnChange) => SetValue(property.Name, value, notifyOnChange);

        protected void SetValue(PropertyData property, object value, bool notifyOnChange) => SetValue(property.Name, value, notifyOnChange);

        protected internal void SetValue(string propertyName, object value, bool notifyOnChange = true)
        {
            _values.TryGetValue(propertyName, out var oldValue);
            if (Equals(oldValue, value))
            {
                return;
            }

            Unsubscribe(oldValue);
            _values[propertyName] = value;
            Subscribe(value);

            var property = GetRegisteredProperties(GetType())[propertyName];
            var args = new AdvancedPropertyChangedEventArgs(this, propertyName, oldValue, value);
            IsDirty = true;
            property.PropertyChangedEventHandler?.Invoke(this, args);
            if (notifyOnChange)
            {
                RaisePropertyChanged(this, args);
            }

            if (!DeferValidationUntilFirstSaveCall || _validatedOnce)
            {
                Validate();
            }
        }

        /// <summary>
        /// Sets a value while loading, without notifications or callbacks.
        /// </summary>
        internal void LoadValue(string propertyName, object value)
        {
            _values.TryGetValue(propertyName, out var oldValue);
            Unsubscribe(oldValue);
            _values[propertyName] = value;
            Subscribe(value);
        }

        internal void ResetIsDirty() => IsDirty = false;

        internal IEnumerable<PropertyData> GetSerializableProperties() => GetRegisteredProperties(GetType()).Values.Where(p => p.IncludeInSerialization);

        private void Subscribe(object value)
        {
            if (value is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += OnChildCollectionChanged;
            }
        }

        private void Unsubscribe(object value)
        {
            if (value is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnChildCollectionChanged;
            }
        }

        private void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => IsDirty = true;
        #endregion

        #region Validation
        /// <summary>
        /// Runs <see cref="ValidateFields"/> and <see cref="ValidateBusinessRules"/> and keeps their errors.
        /// </summary>
        public void Validate(bool force = false)
        {
            if (SuspendValidation && !force)
            {
                return;
            }

            _validatedOnce |= force;
            var hadErrors = HasErrors;
            var fieldResults = new List<IFieldValidationResult>();
            var businessResults = new List<IBusinessRuleValidationResult>();
            ValidateFields(fieldResults);
            ValidateBusinessRules(businessResults);
            if (ValidateUsingDataAnnotations)
            {
                foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(System.ComponentModel.DataAnnotations.ValidationAttribute), true)))
                {
                    var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                    var context = new System.ComponentModel.DataAnnotations.ValidationContext(this) { MemberName = property.Name };
                    if (!System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(property.GetValue(this), context, results))
                    {
                        fieldResults.AddRange(results.Select(r => FieldValidationResult.CreateError(property.Name, r.ErrorMessage)));
                    }
                }
            }

            _fieldErrors.Clear();
            // Only errors are kept, and warnings from ValidateFields and ValidateBusinessRules are
            // dropped; Catel keeps warnings in its ValidationContext and reports them through
            // HasWarnings.
            foreach (var result in fieldResults.Where(r => r.ValidationResultType == ValidationResultType.Error))
            {
                _fieldErrors[result.PropertyName] = result.Message;
            }

            _businessRuleErrors.Clear();
            _businessRuleErrors.AddRange(businessResults.Where(r => r.ValidationResultType == ValidationResultType.Error).Select(r => r.Message));

            if (hadErrors || HasErrors)
            {
                RaisePropertyChanged(nameof(HasErrors));
                foreach (var result in fieldResults)
                {
                    RaisePropertyChanged(result.PropertyName);
                }
            }
        }

        protected virtual void ValidateFields(List<IFieldValidationResult> validationResults)
        {
        }

        protected virtual void ValidateBusinessRules(List<IBusinessRuleValidationResult> validationResults)
        {
        }
        #endregion

        #region IEditableObject
        void IEditableObject.BeginEdit() => _backup = new Dictionary<string, object>(_values);

        void IEditableObject.CancelEdit()
        {
            if (_backup is null)
            {
                return;
            }

            foreach (var entry in _backup)
            {
                SetValue(entry.Key, entry.Value);
            }

            _backup = null;
        }

        void IEditableObject.EndEdit() => _backup = null;
        #endregion
    }

    public abstract class SavableModelBase<T> : ModelBase
        where T : class
    {
        public void Save(Stream stream, ISerializer serializer, ISerializationConfiguration configuration = null)
        {
            serializer.Serialize(this, stream, configuration);
            IsDirty = false;
        }

        public static T Load(Stream stream, ISerializer serializer, ISerializationConfiguration configuration = null)
        {
            var result = serializer.Deserialize(typeof(T), stream, configuration) as T;
            (result as ModelBase)?.ResetIsDirty();

            return result;
        }
    }
}
