// Stand-in for Prism (Prism.Core/Prism.DryIoc) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The container works: Resolve builds a class through its public constructor with the most
// parameters, resolving each parameter the same way. A singleton registration keeps one instance
// per registered service type (so two services registered to the same class get one instance
// each, as DryIoc does); a plain registration builds a new instance per resolve; an unregistered
// concrete class is built directly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            return containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            return containerRegistry.Register(typeof(TFrom), typeof(TTo));
        }
    }
}

namespace Prism.DryIoc
{
    using Prism.Ioc;

    public class DryIocContainerExtension : IContainerExtension
    {
        private sealed class Registration
        {
            public Type To;
            public bool IsSingleton;
            public object Instance;
            public bool HasInstance;
        }

        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        private readonly HashSet<Type> resolving = new HashSet<Type>();
        private readonly object sync = new object();

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            lock (sync)
            {
                registrations[from] = new Registration { To = to, IsSingleton = true };
            }

            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            lock (sync)
            {
                registrations[from] = new Registration { To = to };
            }

            return this;
        }

        public object Resolve(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // One lock for the whole graph (it is re-entrant), so a singleton is built only once.
            lock (sync)
            {
                if (registrations.TryGetValue(type, out var registration))
                {
                    if (registration.HasInstance)
                    {
                        return registration.Instance;
                    }

                    var instance = Construct(type, registration.To);
                    if (registration.IsSingleton)
                    {
                        registration.Instance = instance;
                        registration.HasInstance = true;
                    }

                    return instance;
                }

                if (!IsConstructible(type))
                {
                    throw new InvalidOperationException($"Cannot resolve {type.FullName}: it is not registered and is not a concrete class.");
                }

                return Construct(type, type);
            }
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);
        }

        private object Construct(Type service, Type implementation)
        {
            if (!resolving.Add(service))
            {
                throw new InvalidOperationException($"Cannot resolve {service.FullName}: its constructor depends on itself.");
            }

            try
            {
                var constructor = implementation.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(x => x.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                {
                    throw new InvalidOperationException($"Cannot resolve {service.FullName}: {implementation.FullName} has no public constructor.");
                }

                var arguments = constructor.GetParameters().Select(ResolveParameter).ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException exception) when (exception.InnerException != null)
                {
                    // The constructor's own exception goes to the caller unchanged.
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                resolving.Remove(service);
            }
        }

        private object ResolveParameter(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue && !registrations.ContainsKey(parameter.ParameterType) && !IsConstructible(parameter.ParameterType))
            {
                return parameter.DefaultValue;
            }

            return Resolve(parameter.ParameterType);
        }
    }
}
