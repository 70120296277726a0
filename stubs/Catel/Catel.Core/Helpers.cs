// Stands in for Catel (Argument, AssemblyHelper, Catel.IO.Path, UniqueIdentifierHelper): small helpers the code calls.
namespace Catel
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;

    public static class Argument
    {
        public static void IsNotNull<T>(Expression<Func<T>> expression)
        {
            if (expression.Compile()() is null)
            {
                var name = (expression.Body as MemberExpression)?.Member.Name ?? expression.ToString();
                throw new ArgumentNullException(name);
            }
        }

        public static void IsNotNull(string paramName, object paramValue)
        {
            if (paramValue is null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void IsNotNullOrWhitespace(string paramName, string paramValue)
        {
            if (string.IsNullOrWhiteSpace(paramValue))
            {
                throw new ArgumentException("Value cannot be empty", paramName);
            }
        }
    }

    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Calls the handler whenever the given property of the source changes.
        /// </summary>
        public static void SubscribeToPropertyChanged(this System.ComponentModel.INotifyPropertyChanged source, string propertyName, EventHandler<System.ComponentModel.PropertyChangedEventArgs> handler)
        {
            source.PropertyChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                {
                    handler(sender, e);
                }
            };
        }
    }

    public static class UniqueIdentifierHelper
    {
        private static readonly Dictionary<Type, int> LastIds = new Dictionary<Type, int>();

        /// <summary>
        /// A number unique per type within this process, starting at 1.
        /// </summary>
        public static int GetUniqueIdentifier<T>() => GetUniqueIdentifier(typeof(T));

        public static int GetUniqueIdentifier(Type type)
        {
            lock (LastIds)
            {
                LastIds.TryGetValue(type, out var id);
                LastIds[type] = ++id;
                return id;
            }
        }
    }
}

namespace Catel.Reflection
{
    using System.Linq;
    using System.Reflection;

    public static class AssemblyHelper
    {
        public static Assembly GetEntryAssembly() => Assembly.GetEntryAssembly();
    }

    public static class AssemblyExtensions
    {
        public static string Title(this Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name;

        public static string Version(this Assembly assembly) => assembly.GetName().Version?.ToString();

        public static string InformationalVersion(this Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        public static string Company(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

        public static string Product(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
    }
}

namespace Catel.IO
{
    using System;
    using System.Reflection;
    using Catel.Reflection;

    public enum ApplicationDataTarget
    {
        UserRoaming,
        UserLocal,
    }

    public static class Path
    {
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);

        /// <summary>
        /// [application data]\[company]\[product] of the entry assembly (created if missing).
        /// </summary>
        public static string GetApplicationDataDirectory(ApplicationDataTarget target = ApplicationDataTarget.UserRoaming)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var root = Environment.GetFolderPath(target == ApplicationDataTarget.UserRoaming ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var company = assembly.Company();
            var product = assembly.Product() ?? assembly.GetName().Name;
            var directory = string.IsNullOrWhiteSpace(company) || company == product ? System.IO.Path.Combine(root, product) : System.IO.Path.Combine(root, company, product);
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
