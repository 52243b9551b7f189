/*
 * Stand-in for the Commerce host platform's start-up, service container and scheduler: the host
 * finds the [InitializableModule] classes, lets each IConfigurableModule register its services,
 * then initializes every module; scheduled jobs derive from ScheduledJobBase. Only the members
 * the module and its host use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;

namespace EPiServer.ServiceLocation
{
    /// <summary>
    /// The container: host instances and transient registrations, each transient built through its
    /// constructor with the most parameters that the container can all resolve.
    /// </summary>
    public class ServiceContainer
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public void AddTransient<TService, TImplementation>() where TImplementation : TService
        {
            _factories[typeof(TService)] = () => Build(typeof(TImplementation));
        }

        public void AddSingleton<TService>(TService instance)
        {
            _factories[typeof(TService)] = () => instance;
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public object GetInstance(Type serviceType)
        {
            if (!_factories.TryGetValue(serviceType, out var factory))
            {
                throw new InvalidOperationException("No service is registered for " + serviceType.FullName);
            }
            return factory();
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .First(c => c.GetParameters().All(p => _factories.ContainsKey(p.ParameterType)));
            return constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
        }
    }

    /// <summary>
    /// Gives the container the host set up.
    /// </summary>
    public static class ServiceLocator
    {
        public static ServiceContainer Current { get; private set; }

        public static void SetLocator(ServiceContainer container)
        {
            Current = container;
        }
    }

    /// <summary>
    /// Resolves the service from the current container each time Service is read.
    /// </summary>
    public struct Injected<T>
    {
        public T Service => ServiceLocator.Current.GetInstance<T>();
    }

    /// <summary>
    /// Handed to each IConfigurableModule to register its services.
    /// </summary>
    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(ServiceContainer services)
        {
            Services = services;
        }

        public ServiceContainer Services { get; }
    }

    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }
}

namespace EPiServer.Framework
{
    /// <summary>
    /// Marks a class that the host creates and initializes at start-up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// The host's start-up: creates the [InitializableModule] classes of the given assemblies,
    /// makes the container current, runs ConfigureContainer, then Initialize on each module.
    /// </summary>
    public class InitializationEngine
    {
        private readonly ServiceContainer _services;
        private readonly List<IInitializableModule> _modules;

        public InitializationEngine(ServiceContainer services, params Assembly[] assemblies)
        {
            _services = services;
            _modules = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(InitializableModuleAttribute)) && typeof(IInitializableModule).IsAssignableFrom(t))
                .Select(t => (IInitializableModule)Activator.CreateInstance(t)).ToList();
        }

        public void Initialize()
        {
            ServiceLocator.SetLocator(_services);
            foreach (var module in _modules.OfType<IConfigurableModule>())
            {
                module.ConfigureContainer(new ServiceConfigurationContext(_services));
            }
            _modules.ForEach(m => m.Initialize(this));
        }

        public void Uninitialize()
        {
            _modules.ForEach(m => m.Uninitialize(this));
        }
    }
}

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool DefaultEnabled { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    /// <summary>
    /// A scheduled job; the scheduler calls Execute and shows its result and last status.
    /// </summary>
    public abstract class ScheduledJobBase
    {
        public bool IsStoppable { get; set; }

        public string Status { get; private set; }

        protected void OnStatusChanged(string statusMessage)
        {
            Status = statusMessage;
        }

        public virtual void Stop()
        {
        }

        public abstract string Execute();
    }
}
