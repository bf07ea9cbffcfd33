// Stand-in for the DryIoc dependency-injection container library, which the package registry does
// not serve. Only the members that the program calls are here: Container, Register / RegisterInstance /
// RegisterDelegate with Reuse.Singleton or Reuse.Transient, Resolve, IsRegistered and Dispose.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    /// <summary>Resolves services from the registrations.</summary>
    public interface IResolver
    {
        /// <summary>Returns the service registered for <paramref name="serviceType"/>; throws <see cref="ContainerException"/> if there is none.</summary>
        object Resolve(Type serviceType);
    }

    /// <summary>Holds the registrations.</summary>
    public interface IRegistrator
    {
        /// <summary>Registers the factory for <paramref name="serviceType"/>, replacing an earlier one. The factory runs on resolve, never here.</summary>
        void Register(Type serviceType, Func<IResolver, object> factory, IReuse reuse);

        /// <summary>Whether <paramref name="serviceType"/> has a registration.</summary>
        bool IsRegistered(Type serviceType);
    }

    /// <summary>The container: registrations, resolution and disposal of the singletons it created.</summary>
    public interface IContainer : IResolver, IRegistrator, IDisposable
    {
    }

    /// <summary>How long a resolved service lives.</summary>
    public interface IReuse
    {
    }

    /// <summary>The two reuses: a new instance on every resolve, or one instance created on first resolve.</summary>
    public static class Reuse
    {
        public static readonly IReuse Transient = new NamedReuse(nameof(Transient));
        public static readonly IReuse Singleton = new NamedReuse(nameof(Singleton));

        private sealed class NamedReuse : IReuse
        {
            private readonly string _name;
            public NamedReuse(string name) { _name = name; }
            public override string ToString() => _name;
        }
    }

    /// <summary>Thrown when a service cannot be resolved.</summary>
    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message) { }
    }

    /// <summary>Generic resolution.</summary>
    public static class Resolver
    {
        public static T Resolve<T>(this IResolver resolver) => (T)resolver.Resolve(typeof(T));
    }

    /// <summary>Generic registrations. All of them are lazy: nothing is constructed until it is resolved.</summary>
    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null)
            where TImplementation : TService
            => registrator.Register(typeof(TService), r => Construct(typeof(TImplementation), r), reuse);

        public static void Register<TImplementation>(this IRegistrator registrator, IReuse reuse = null)
            => registrator.Register<TImplementation, TImplementation>(reuse);

        /// <summary>Registers an instance made by the caller; the container hands it out and never disposes it.</summary>
        public static void RegisterInstance<T>(this IRegistrator registrator, T instance)
            => registrator.Register(typeof(T), _ => instance, Reuse.Transient);

        public static void RegisterDelegate<T>(this IRegistrator registrator, Func<IResolver, T> factory, IReuse reuse = null)
            => registrator.Register(typeof(T), r => factory(r), reuse);

        public static bool IsRegistered<T>(this IRegistrator registrator) => registrator.IsRegistered(typeof(T));

        /// <summary>Calls the public constructor with the most parameters, each resolved from the container
        /// (an unregistered parameter that has a default value gets that default).</summary>
        private static object Construct(Type type, IResolver resolver)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null || type.IsAbstract)
                throw new ContainerException($"Unable to construct {type}: it has no public constructor or is abstract.");

            ParameterInfo[] parameters = constructor.GetParameters();
            var arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo parameter = parameters[i];
                bool useDefault = parameter.HasDefaultValue
                    && !(resolver is IRegistrator registrator && registrator.IsRegistered(parameter.ParameterType));
                arguments[i] = useDefault ? parameter.DefaultValue : resolver.Resolve(parameter.ParameterType);
            }
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }

    /// <summary>A small thread-safe container.</summary>
    public class Container : IContainer
    {
        private sealed class Registration
        {
            public Func<IResolver, object> Factory;
            public IReuse Reuse;
            public object Instance;
            public volatile bool IsCreated;
        }

        [ThreadStatic] private static HashSet<Registration> t_resolving;

        private readonly object _sync = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly List<IDisposable> _createdDisposables = new List<IDisposable>();

        public void Register(Type serviceType, Func<IResolver, object> factory, IReuse reuse)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            var registration = new Registration { Factory = factory, Reuse = reuse ?? DryIoc.Reuse.Transient };
            lock (_sync)
                _registrations[serviceType] = registration;
        }

        public bool IsRegistered(Type serviceType)
        {
            lock (_sync)
                return _registrations.ContainsKey(serviceType);
        }

        public object Resolve(Type serviceType)
        {
            Registration registration;
            lock (_sync)
                _registrations.TryGetValue(serviceType, out registration);
            if (registration == null)
                throw new ContainerException($"Unable to resolve {serviceType}: it is not registered.");

            if (registration.Reuse != DryIoc.Reuse.Singleton)
                return Create(registration, serviceType);

            if (registration.IsCreated)
                return registration.Instance;
            lock (registration)
            {
                if (!registration.IsCreated)
                {
                    object instance = Create(registration, serviceType);
                    if (instance is IDisposable disposable)
                        lock (_sync)
                            _createdDisposables.Add(disposable);
                    registration.Instance = instance;
                    registration.IsCreated = true;
                }
                return registration.Instance;
            }
        }

        private object Create(Registration registration, Type serviceType)
        {
            HashSet<Registration> resolving = t_resolving ??= new HashSet<Registration>();
            if (!resolving.Add(registration))
                throw new ContainerException($"Unable to resolve {serviceType}: it depends on itself.");
            try
            {
                return registration.Factory(this);
            }
            finally
            {
                resolving.Remove(registration);
            }
        }

        /// <summary>Disposes the singletons this container created, the last created first.</summary>
        public void Dispose()
        {
            IDisposable[] created;
            lock (_sync)
            {
                created = _createdDisposables.ToArray();
                _createdDisposables.Clear();
            }
            for (int i = created.Length - 1; i >= 0; i--)
                created[i].Dispose();
        }
    }
}
