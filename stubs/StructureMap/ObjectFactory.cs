// Stand-in for StructureMap 2.x (only StructureMap 4 is served, and it dropped this API): the
// container members the CMS calls. Defaults come from registries, from StructureMap.config in the
// application's base directory (<DefaultInstance PluginType="..." PluggedType="..."/>) and from
// scanning (interface IName -> class Name); instances are built through their greediest public
// constructor, each argument resolved the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using StructureMap.Configuration.DSL;
using StructureMap.Graph;

namespace StructureMap
{
    public class StructureMapException : Exception
    {
        public StructureMapException(string message) : base(message) { }
    }

    public interface IInitializationExpression
    {
        bool UseDefaultStructureMapConfigFile { get; set; }
        void AddRegistry(Registry registry);
    }

    public class ConfigurationExpression : Registry, IInitializationExpression
    {
        public bool UseDefaultStructureMapConfigFile { get; set; }

        public void AddRegistry(Registry registry)
        {
            Included.Add(registry);
        }
    }

    public static class ObjectFactory
    {
        private static readonly object sync = new object();
        private static Dictionary<Type, Registry.Instance> defaults = new Dictionary<Type, Registry.Instance>();
        private const string ScopeKey = "StructureMap.HttpScoped";
        [ThreadStatic] private static Dictionary<Registry.Instance, object> threadScope;

        /// <summary>Starts again with what the expression registers.</summary>
        public static void Initialize(Action<IInitializationExpression> action)
        {
            lock (sync) defaults = new Dictionary<Type, Registry.Instance>();
            Configure(action);
        }

        public static void Configure(Action<ConfigurationExpression> action)
        {
            ConfigurationExpression expression = new ConfigurationExpression();
            action(expression);
            if (expression.UseDefaultStructureMapConfigFile)
                ReadConfigFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StructureMap.config"));
            Apply(expression);
        }

        private static void Apply(Registry registry)
        {
            lock (sync)
                foreach (KeyValuePair<Type, Registry.Instance> pair in registry.Defaults)
                    defaults[pair.Key] = pair.Value;
            foreach (Registry included in registry.Included) Apply(included);
        }

        internal static void SetDefaultIfMissing(Type pluginType, Registry.Instance instance)
        {
            lock (sync)
                if (!defaults.ContainsKey(pluginType)) defaults[pluginType] = instance;
        }

        private static void ReadConfigFile(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement element in document.SelectNodes("//DefaultInstance"))
            {
                Type pluginType = FindType(element.GetAttribute("PluginType"));
                Type pluggedType = FindType(element.GetAttribute("PluggedType"));
                lock (sync) defaults[pluginType] = new Registry.Instance { ConcreteType = pluggedType };
            }
        }

        private static Type FindType(string name)
        {
            Type type = Type.GetType(name);
            if (type == null)
            {
                string typeName = name.Split(',')[0].Trim();
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            }
            if (type == null) throw new StructureMapException("StructureMap.config names a type that can't be loaded: " + name);
            return type;
        }

        public static T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public static object GetInstance(Type pluginType)
        {
            Registry.Instance instance;
            lock (sync) defaults.TryGetValue(pluginType, out instance);
            if (instance == null)
            {
                if (pluginType.IsAbstract || pluginType.IsInterface || pluginType.IsPrimitive || pluginType == typeof(string))
                    throw new StructureMapException("No default instance is registered for " + pluginType.FullName);
                instance = new Registry.Instance { ConcreteType = pluginType };
            }

            switch (instance.Lifecycle)
            {
                case Registry.Lifecycle.Singleton:
                    lock (instance)
                    {
                        if (instance.Object == null) instance.Object = Build(instance.ConcreteType);
                        return instance.Object;
                    }
                case Registry.Lifecycle.HttpContext:
                    IDictionary<Registry.Instance, object> scope = Scope();
                    object scoped;
                    if (!scope.TryGetValue(instance, out scoped))
                    {
                        scoped = Build(instance.ConcreteType);
                        scope[instance] = scoped;
                    }
                    return scoped;
                // A transient default is built anew on every request, including each constructor
                // argument. In StructureMap 2.x, one GetInstance call shares a single per-request
                // instance across the whole object graph it builds.
                default:
                    return instance.Object ?? Build(instance.ConcreteType);
            }
        }

        /// <summary>
        /// Disposes the objects kept for the current request (or thread, outside a request).
        /// </summary>
        public static void ReleaseAndDisposeAllHttpScopedObjects()
        {
            IDictionary<Registry.Instance, object> scope = Scope();
            foreach (IDisposable disposable in scope.Values.OfType<IDisposable>().ToList())
            {
                // The request may have disposed an object itself already, and a second Dispose throw.
                try { disposable.Dispose(); }
                catch (Exception) { }
            }
            scope.Clear();
        }

        private static IDictionary<Registry.Instance, object> Scope()
        {
            HttpContext context = HttpContext.Current;
            if (context == null) return threadScope ?? (threadScope = new Dictionary<Registry.Instance, object>());
            Dictionary<Registry.Instance, object> scope = context.Items[ScopeKey] as Dictionary<Registry.Instance, object>;
            if (scope == null) context.Items[ScopeKey] = scope = new Dictionary<Registry.Instance, object>();
            return scope;
        }

        private static object Build(Type concreteType)
        {
            ConstructorInfo constructor = concreteType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null) throw new StructureMapException(concreteType.FullName + " has no public constructor");
            object[] arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

namespace StructureMap.Configuration.DSL
{
    /// <summary>
    /// A set of defaults: For&lt;T&gt;() with its lifecycle and its default instance.
    /// </summary>
    public class Registry
    {
        public enum Lifecycle { Transient, Singleton, HttpContext }

        public class Instance
        {
            public Type ConcreteType;
            public object Object;
            public Lifecycle Lifecycle;
        }

        internal readonly Dictionary<Type, Instance> Defaults = new Dictionary<Type, Instance>();
        internal readonly List<Registry> Included = new List<Registry>();

        public CreatePluginFamilyExpression<T> For<T>()
        {
            Instance instance = new Instance { ConcreteType = typeof(T) };
            Defaults[typeof(T)] = instance;
            return new CreatePluginFamilyExpression<T>(instance);
        }

        public void Scan(Action<IAssemblyScanner> action)
        {
            AssemblyScanner scanner = new AssemblyScanner();
            action(scanner);
            scanner.Apply(this);
        }
    }

    public class CreatePluginFamilyExpression<T>
    {
        private readonly Registry.Instance instance;

        internal CreatePluginFamilyExpression(Registry.Instance instance)
        {
            this.instance = instance;
        }

        public CreatePluginFamilyExpression<T> Singleton()
        {
            instance.Lifecycle = Registry.Lifecycle.Singleton;
            return this;
        }

        public CreatePluginFamilyExpression<T> HttpContextScoped()
        {
            instance.Lifecycle = Registry.Lifecycle.HttpContext;
            return this;
        }

        public DefaultExpression TheDefault { get { return new DefaultExpression(instance); } }

        public CreatePluginFamilyExpression<T> TheDefaultIsConcreteType<TConcrete>() where TConcrete : T
        {
            instance.ConcreteType = typeof(TConcrete);
            return this;
        }

        public class DefaultExpression
        {
            private readonly Registry.Instance instance;

            internal DefaultExpression(Registry.Instance instance)
            {
                this.instance = instance;
            }

            public void IsThis(T value)
            {
                instance.Object = value;
                instance.ConcreteType = value.GetType();
            }
        }
    }
}

namespace StructureMap.Graph
{
    public interface IAssemblyScanner
    {
        void LookForRegistries();
        void AssembliesFromPath(string path);
        void ExcludeType<T>();
        void WithDefaultConventions();
    }

    internal class AssemblyScanner : IAssemblyScanner
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly List<Type> excluded = new List<Type>();
        private bool registries, conventions;

        public void LookForRegistries() { registries = true; }

        public void WithDefaultConventions() { conventions = true; }

        public void ExcludeType<T>() { excluded.Add(typeof(T)); }

        /// <summary>Every assembly (*.dll) of the folder; none when it does not exist.</summary>
        public void AssembliesFromPath(string path)
        {
            if (Directory.Exists(path))
                foreach (string file in Directory.GetFiles(path, "*.dll"))
                    assemblies.Add(Assembly.LoadFrom(file));
        }

        internal void Apply(Registry registry)
        {
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (!type.IsClass || type.IsAbstract || excluded.Contains(type)) continue;
                if (registries && typeof(Registry).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    registry.Included.Add((Registry)Activator.CreateInstance(type));
                if (conventions)
                    foreach (Type pluginType in type.GetInterfaces().Where(i => i.Name == "I" + type.Name && !excluded.Contains(i)))
                        ObjectFactory.SetDefaultIfMissing(pluginType, new Registry.Instance { ConcreteType = type });
            }
        }
    }
}
