// Stand-in for Ninject (not served by NuGet here): only the members Evritix.Library calls.
// A kernel loads its modules' bindings and builds the bound type through its public
// constructor, filling each parameter from a ConstructorArgument of that name, else by
// resolving the parameter's type from the kernel.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Ninject.Modules;
    using Ninject.Parameters;

    /// <summary>
    /// A container that builds instances of bound types.
    /// </summary>
    public interface IKernel
    {
        /// <summary>
        /// Builds (or, in singleton scope, returns) an instance of the type bound to the service.
        /// </summary>
        object Get(Type service, ConstructorArgument[] arguments);
    }

    /// <summary>
    /// A kernel holding the bindings of the modules it was made with; a later binding of a
    /// service replaces an earlier one.
    /// </summary>
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (NinjectModule module in modules)
            {
                foreach (Binding binding in module.LoadBindings())
                {
                    this.bindings[binding.Service] = binding;
                }
            }
        }

        public object Get(Type service, ConstructorArgument[] arguments)
        {
            Binding binding;
            if (!this.bindings.TryGetValue(service, out binding))
            {
                // An unbound concrete type binds to itself.
                if (service.IsAbstract || service.IsInterface)
                {
                    throw new InvalidOperationException("No binding for " + service);
                }

                binding = new Binding(service);
                binding.Implementation = service;
            }

            if (binding.Instance != null)
            {
                return binding.Instance;
            }

            ConstructorInfo constructor = binding.Implementation.GetConstructors()
                .OrderByDescending(ctor => ctor.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException(binding.Implementation + " has no public constructor.");
            }

            object[] values = constructor.GetParameters()
                .Select(parameter =>
                    {
                        ConstructorArgument argument = arguments.FirstOrDefault(arg => arg.Name == parameter.Name);
                        return argument != null ? argument.Value : this.Get(parameter.ParameterType, new ConstructorArgument[0]);
                    })
                .ToArray();
            object instance = constructor.Invoke(values);
            if (binding.Singleton)
            {
                binding.Instance = instance;
            }

            return instance;
        }
    }

    /// <summary>
    /// The generic form of IKernel.Get.
    /// </summary>
    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel, params ConstructorArgument[] arguments)
        {
            return (T)kernel.Get(typeof(T), arguments);
        }
    }
}

namespace Ninject.Modules
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A set of bindings, made by Load each time a kernel loads the module.
    /// </summary>
    public abstract class NinjectModule
    {
        private readonly List<Binding> bindings = new List<Binding>();

        public abstract void Load();

        public Binding<T> Bind<T>()
        {
            var binding = new Binding<T>();
            this.bindings.Add(binding);
            return binding;
        }

        internal IList<Binding> LoadBindings()
        {
            this.bindings.Clear();
            this.Load();
            return this.bindings;
        }
    }

    /// <summary>
    /// A service type, the type built for it and its scope.
    /// </summary>
    public class Binding
    {
        internal Binding(Type service)
        {
            this.Service = service;
        }

        internal Type Service { get; private set; }

        internal Type Implementation { get; set; }

        internal bool Singleton { get; set; }

        internal object Instance { get; set; }

        /// <summary>
        /// Keeps the first instance built and hands it out on every later Get.
        /// </summary>
        public void InSingletonScope()
        {
            this.Singleton = true;
        }
    }

    /// <summary>
    /// A binding of the service T.
    /// </summary>
    public class Binding<T> : Binding
    {
        internal Binding()
            : base(typeof(T))
        {
        }

        public Binding To<TImplementation>() where TImplementation : T
        {
            this.Implementation = typeof(TImplementation);
            return this;
        }
    }
}

namespace Ninject.Parameters
{
    /// <summary>
    /// A value for the constructor parameter of the given name.
    /// </summary>
    public class ConstructorArgument
    {
        public ConstructorArgument(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
