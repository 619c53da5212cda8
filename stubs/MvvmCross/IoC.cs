// Stand-in for MvvmCross 8's IoC container (MvvmCross.IoC), part of the MvvmCross stand-in (see
// Mvx.cs): registrations by type, instance, factory or open generic, lazy singletons and
// construction through the constructor with the most parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Exceptions;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        bool CanResolve<T>() where T : class;
        object Resolve(Type type);
        T Resolve<T>() where T : class;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type interfaceType, Type implementationType);
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        object IoCConstruct(Type type);
        T IoCConstruct<T>() where T : class;
    }

    /// <summary>
    /// The container: singletons (built on first resolve when registered lazily), types built anew
    /// on each resolve (open generic types too), and construction through the public constructor
    /// with the most parameters, each resolved from the container.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, Type> openGenerics = new Dictionary<Type, Type>();
        private readonly object gate = new object();

        /// <summary>Creates a new, empty container and makes it Mvx.IoCProvider.</summary>
        public static IMvxIoCProvider Initialize()
        {
            var provider = new MvxIoCProvider();
            provider.RegisterSingleton<IMvxIoCProvider>(provider);
            return Mvx.IoCProvider = provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (gate)
            {
                return resolvers.ContainsKey(type) || type.IsGenericType && openGenerics.ContainsKey(type.GetGenericTypeDefinition());
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (gate)
            {
                if (!resolvers.TryGetValue(type, out resolver))
                {
                    if (!type.IsGenericType || !openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                    {
                        throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
                    }
                    var closed = open.MakeGenericType(type.GetGenericArguments());
                    resolver = () => IoCConstruct(closed);
                }
            }
            return resolver();
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => Register(typeof(TInterface), () => instance);

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface => RegisterType(typeof(TInterface), typeof(TType));

        public void RegisterType(Type interfaceType, Type implementationType)
        {
            if (interfaceType.IsGenericTypeDefinition)
            {
                lock (gate)
                {
                    openGenerics[interfaceType] = implementationType;
                }
                return;
            }
            Register(interfaceType, () => IoCConstruct(implementationType));
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new MvxIoCResolveException($"{type.FullName} has no public constructor");
            // Every parameter must resolve, or the call throws. MvvmCross's container instead
            // passes Type.Missing for an optional parameter it cannot resolve.
            var arguments = constructor.GetParameters().Select(p =>
            {
                try
                {
                    return Resolve(p.ParameterType);
                }
                catch (MvxIoCResolveException e)
                {
                    throw new MvxIoCResolveException($"Failed to construct {type.Name}: parameter {p.Name}: {e.Message}");
                }
            }).ToArray();
            return constructor.Invoke(arguments);
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (gate)
            {
                resolvers[type] = resolver;
            }
        }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }

    public static class MvxIoCProviderExtensions
    {
        /// <summary>Registers TType as the one TInterface, constructed on its first resolve.</summary>
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface
        {
            ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(this IMvxIoCProvider ioc, Func<TInterface> constructor)
            where TInterface : class
        {
            ioc.RegisterSingleton(constructor);
        }
    }
}
