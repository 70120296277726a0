// Stands in for Catel (Catel.IoC): a service locator with singleton/transient registrations, a type factory
// doing constructor injection (given arguments first, the rest resolved), and the dependency-resolver extensions.
namespace Catel.IoC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public enum RegistrationType
    {
        Singleton,
        Transient,
    }

    public interface IDependencyResolver
    {
        bool CanResolve(Type type, object tag = null);
        object Resolve(Type type, object tag = null);
    }

    public interface IServiceLocator : IDependencyResolver
    {
        void RegisterType(Type serviceType, Type serviceImplementationType, object tag = null, RegistrationType registrationType = RegistrationType.Singleton, bool registerIfAlreadyRegistered = true);
        void RegisterInstance(Type serviceType, object instance, object tag = null);
        bool IsTypeRegistered(Type serviceType, object tag = null);
        object ResolveType(Type serviceType, object tag = null);
        void RemoveType(Type serviceType, object tag = null);
    }

    public interface ITypeFactory
    {
        object CreateInstance(Type typeToConstruct);
        object CreateInstanceWithParameters(Type typeToConstruct, params object[] parameters);
        object CreateInstanceWithParametersAndAutoCompletion(Type typeToConstruct, params object[] parameters);

        T CreateInstance<T>() => (T)CreateInstance(typeof(T));

        T CreateInstanceWithParameters<T>(params object[] parameters) => (T)CreateInstanceWithParameters(typeof(T), parameters);

        T CreateInstanceWithParametersAndAutoCompletion<T>(params object[] parameters) => (T)CreateInstanceWithParametersAndAutoCompletion(typeof(T), parameters);
    }

    public class ServiceLocator : IServiceLocator
    {
        private static readonly Lazy<ServiceLocator> DefaultInstance = new Lazy<ServiceLocator>(CreateDefault);

        private readonly object _lock = new object();
        private readonly Dictionary<(Type, object), Registration> _registrations = new Dictionary<(Type, object), Registration>();

        public ServiceLocator()
        {
            TypeFactory = new TypeFactory(this);
            RegisterInstance(typeof(IServiceLocator), this);
            RegisterInstance(typeof(IDependencyResolver), this);
            RegisterInstance(typeof(ITypeFactory), TypeFactory);
        }

        public static IServiceLocator Default => DefaultInstance.Value;

        internal TypeFactory TypeFactory { get; }

        public void RegisterType(Type serviceType, Type serviceImplementationType, object tag = null, RegistrationType registrationType = RegistrationType.Singleton, bool registerIfAlreadyRegistered = true)
        {
            lock (_lock)
            {
                if (!registerIfAlreadyRegistered && _registrations.ContainsKey((serviceType, tag)))
                {
                    return;
                }

                _registrations[(serviceType, tag)] = new Registration(serviceImplementationType, registrationType);
            }
        }

        public void RegisterInstance(Type serviceType, object instance, object tag = null)
        {
            lock (_lock)
            {
                _registrations[(serviceType, tag)] = new Registration(instance.GetType(), RegistrationType.Singleton) { Instance = instance };
            }
        }

        public bool IsTypeRegistered(Type serviceType, object tag = null)
        {
            lock (_lock)
            {
                return _registrations.ContainsKey((serviceType, tag));
            }
        }

        public void RemoveType(Type serviceType, object tag = null)
        {
            lock (_lock)
            {
                _registrations.Remove((serviceType, tag));
            }
        }

        public bool CanResolve(Type type, object tag = null) => IsTypeRegistered(type, tag) || IsCreatable(type);

        public object Resolve(Type type, object tag = null) => ResolveType(type, tag);

        /// <summary>
        /// Resolves a registered type; a concrete class that is not registered is created (and not kept).
        /// </summary>
        public object ResolveType(Type serviceType, object tag = null)
        {
            Registration registration;
            lock (_lock)
            {
                _registrations.TryGetValue((serviceType, tag), out registration);
                if (registration?.Instance != null)
                {
                    return registration.Instance;
                }
            }

            if (registration is null)
            {
                if (!IsCreatable(serviceType))
                {
                    throw new TypeNotRegisteredException(serviceType, $"The type '{serviceType.FullName}' is not registered");
                }

                return TypeFactory.CreateInstance(serviceType);
            }

            if (registration.RegistrationType == RegistrationType.Transient)
            {
                return TypeFactory.CreateInstance(registration.ImplementationType);
            }

            lock (registration)
            {
                return registration.Instance ??= TypeFactory.CreateInstance(registration.ImplementationType);
            }
        }

        private static bool IsCreatable(Type type) => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);

        private static ServiceLocator CreateDefault()
        {
            var serviceLocator = new ServiceLocator();
            CoreRegistrations.Register(serviceLocator);

            // As Catel's assemblies do when loaded, the WPF part registers its service implementations.
            try
            {
                var wpf = Assembly.Load("Catel.MVVM.Wpf");
                wpf.GetType("Catel.CatelWpfRegistrations")?.GetMethod("Register")?.Invoke(null, new object[] { serviceLocator });
            }
            catch (Exception)
            {
                // No WPF part (or no WPF at run time): the core services alone.
            }

            return serviceLocator;
        }

        private sealed class Registration
        {
            public Registration(Type implementationType, RegistrationType registrationType)
            {
                ImplementationType = implementationType;
                RegistrationType = registrationType;
            }

            public Type ImplementationType { get; }
            public RegistrationType RegistrationType { get; }
            public object Instance { get; set; }
        }
    }

    public class TypeNotRegisteredException : Exception
    {
        public TypeNotRegisteredException(Type requestedType, string message)
            : base(message)
        {
            RequestedType = requestedType;
        }

        public Type RequestedType { get; }
    }

    public class TypeFactory : ITypeFactory
    {
        private readonly IServiceLocator _serviceLocator;

        public TypeFactory(IServiceLocator serviceLocator) => _serviceLocator = serviceLocator;

        public static ITypeFactory Default => ServiceLocator.Default.ResolveType<ITypeFactory>();

        public object CreateInstance(Type typeToConstruct) => CreateInstanceWithParametersAndAutoCompletion(typeToConstruct);

        public object CreateInstanceWithParameters(Type typeToConstruct, params object[] parameters)
        {
            foreach (var constructor in GetConstructors(typeToConstruct).Where(c => c.GetParameters().Length == parameters.Length))
            {
                var values = TryMatch(constructor, parameters, false);
                if (values != null)
                {
                    return Invoke(constructor, values);
                }
            }

            throw new InvalidOperationException($"No constructor of '{typeToConstruct.FullName}' takes the given parameters");
        }

        /// <summary>
        /// Uses the constructor with the most parameters that can be filled: the given arguments, in order, then the
        /// remaining parameters resolved from the service locator.
        /// </summary>
        public object CreateInstanceWithParametersAndAutoCompletion(Type typeToConstruct, params object[] parameters)
        {
            parameters ??= Array.Empty<object>();
            foreach (var constructor in GetConstructors(typeToConstruct))
            {
                var values = TryMatch(constructor, parameters, true);
                if (values != null)
                {
                    return Invoke(constructor, values);
                }
            }

            throw new InvalidOperationException($"No constructor of '{typeToConstruct.FullName}' can be completed from the given parameters and the registered services");
        }

        private static IEnumerable<ConstructorInfo> GetConstructors(Type type) =>
            type.GetConstructors(BindingFlags.Instance | BindingFlags.Public).OrderByDescending(c => c.GetParameters().Length);

        private static object Invoke(ConstructorInfo constructor, object[] values)
        {
            try
            {
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private object[] TryMatch(ConstructorInfo constructor, object[] parameters, bool autoComplete)
        {
            var constructorParameters = constructor.GetParameters();
            var values = new object[constructorParameters.Length];
            var next = 0;
            for (var i = 0; i < constructorParameters.Length; i++)
            {
                var parameterType = constructorParameters[i].ParameterType;
                if (next < parameters.Length && (parameters[next] is null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(parameters[next])))
                {
                    values[i] = parameters[next++];
                }
                else if (autoComplete && _serviceLocator.IsTypeRegistered(parameterType))
                {
                    values[i] = _serviceLocator.ResolveType(parameterType);
                }
                else if (autoComplete && constructorParameters[i].HasDefaultValue)
                {
                    values[i] = constructorParameters[i].DefaultValue;
                }
                else
                {
                    return null;
                }
            }

            return next == parameters.Length ? values : null;
        }
    }

    public class DependencyResolverManager
    {
        public static DependencyResolverManager Default { get; } = new DependencyResolverManager();

        public IDependencyResolver DefaultDependencyResolver => ServiceLocator.Default;

        /// <summary>
        /// The instance argument is ignored, so this always returns the default resolver. Catel's
        /// manager first returns a resolver registered for that instance, then one registered for
        /// its type, and only then the default.
        /// </summary>
        public IDependencyResolver GetDependencyResolverForInstance(object instance) => DefaultDependencyResolver;

        /// <summary>
        /// The type argument is ignored here too, so this always returns the default resolver.
        /// Catel's manager returns a resolver registered for that type when one was set.
        /// </summary>
        public IDependencyResolver GetDependencyResolverForType(Type type) => DefaultDependencyResolver;
    }

    public static class ServiceLocatorExtensions
    {
        public static void RegisterType<TService, TServiceImplementation>(this IServiceLocator serviceLocator, RegistrationType registrationType = RegistrationType.Singleton, bool registerIfAlreadyRegistered = true)
            where TServiceImplementation : TService
        {
            serviceLocator.RegisterType(typeof(TService), typeof(TServiceImplementation), null, registrationType, registerIfAlreadyRegistered);
        }

        public static void RegisterType<TService>(this IServiceLocator serviceLocator, RegistrationType registrationType = RegistrationType.Singleton, bool registerIfAlreadyRegistered = true)
        {
            serviceLocator.RegisterType(typeof(TService), typeof(TService), null, registrationType, registerIfAlreadyRegistered);
        }

        public static void RegisterTypeIfNotYetRegistered<TService, TServiceImplementation>(this IServiceLocator serviceLocator, RegistrationType registrationType = RegistrationType.Singleton)
            where TServiceImplementation : TService
        {
            serviceLocator.RegisterType(typeof(TService), typeof(TServiceImplementation), null, registrationType, false);
        }

        public static void RegisterInstance<TService>(this IServiceLocator serviceLocator, TService instance, object tag = null)
        {
            serviceLocator.RegisterInstance(typeof(TService), instance, tag);
        }

        public static bool IsTypeRegistered<TService>(this IServiceLocator serviceLocator, object tag = null) => serviceLocator.IsTypeRegistered(typeof(TService), tag);

        public static TService ResolveType<TService>(this IServiceLocator serviceLocator, object tag = null) => (TService)serviceLocator.ResolveType(typeof(TService), tag);
    }

    public static class DependencyResolverExtensions
    {
        public static T Resolve<T>(this IDependencyResolver dependencyResolver, object tag = null) => (T)dependencyResolver.Resolve(typeof(T), tag);

        public static bool CanResolve<T>(this IDependencyResolver dependencyResolver, object tag = null) => dependencyResolver.CanResolve(typeof(T), tag);
    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// The object is ignored and the default resolver is returned. Catel asks
        /// DependencyResolverManager for the resolver of this particular instance.
        /// </summary>
        public static IDependencyResolver GetDependencyResolver(this object obj) => DependencyResolverManager.Default.DefaultDependencyResolver;

        public static IServiceLocator GetServiceLocator(this object obj) => ServiceLocator.Default;

        public static ITypeFactory GetTypeFactory(this object obj) => ServiceLocator.Default.ResolveType<ITypeFactory>();

        public static T Resolve<T>(this object obj, object tag = null) => (T)ServiceLocator.Default.ResolveType(typeof(T), tag);
    }
}
