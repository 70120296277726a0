// Stands in for Catel (Catel.Data.ObservableObject and AdvancedPropertyChangedEventArgs): change notification
// for models and view models. Auto-properties are woven by PropertyChanged.Fody, which calls
// OnPropertyChanged(string, object, object) below; that hook also runs a parameterless On<Property>Changed()
// method, as Catel.Fody did.
namespace Catel.Data
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Reflection;

    public class AdvancedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public AdvancedPropertyChangedEventArgs(object originalSender, string propertyName)
            : this(originalSender, propertyName, null, null)
        {
            IsOldValueMeaningful = false;
            IsNewValueMeaningful = false;
        }

        public AdvancedPropertyChangedEventArgs(object originalSender, string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OriginalSender = originalSender;
            LatestSender = originalSender;
            OldValue = oldValue;
            NewValue = newValue;
            IsOldValueMeaningful = true;
            IsNewValueMeaningful = true;
        }

        public object OriginalSender { get; }
        public object LatestSender { get; }
        public object OldValue { get; }
        public object NewValue { get; }
        public bool IsOldValueMeaningful { get; }
        public bool IsNewValueMeaningful { get; }
    }

    public class ObservableObject : INotifyPropertyChanged
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> ChangedMethods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(this, new AdvancedPropertyChangedEventArgs(this, propertyName));
        }

        /// <summary>
        /// Tells bindings that every property may have changed (an empty property name).
        /// </summary>
        public void RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);

        protected void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
        {
            RaisePropertyChanged(this, new AdvancedPropertyChangedEventArgs(this, propertyName, oldValue, newValue));
        }

        protected void RaisePropertyChanged(object sender, AdvancedPropertyChangedEventArgs e)
        {
            OnPropertyChangedCore(e);
            OnPropertyChanged(e);
            PropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Called by the setters that PropertyChanged.Fody weaves into auto-properties.
        /// </summary>
        protected void OnPropertyChanged(string propertyName, object before, object after)
        {
            if (IsRegisteredProperty(propertyName))
            {
                // A property kept through GetValue/SetValue has already raised its own notification.
                return;
            }

            var method = ChangedMethods.GetOrAdd((GetType(), propertyName), key => FindChangedMethod(key.Item1, key.Item2));
            method?.Invoke(this, null);
            RaisePropertyChanged(propertyName, before, after);
        }

        internal virtual void OnPropertyChangedCore(AdvancedPropertyChangedEventArgs e)
        {
        }

        protected virtual bool IsRegisteredProperty(string propertyName) => false;

        protected virtual void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
        }

        private static MethodInfo FindChangedMethod(Type type, string propertyName)
        {
            for (var t = type; t != null && t != typeof(ObservableObject); t = t.BaseType)
            {
                var method = t.GetMethod($"On{propertyName}Changed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }
    }
}
