// Host stand-in: the project schematic (systems, components, sources), the resolver and a collection extension.
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ProjectSchematic.Data;
using Melmedex.Study.Core.ExtensionMethods;

namespace Melmedex.ProjectSchematic
{
    public enum State
    {
        UpToDate,
        RequiresUpdate,
        Unfulfilled,
        Interrupted
    }
}

namespace Melmedex.ProjectSchematic.UiModel
{
    public class ComponentState
    {
        public ComponentState(State state)
        {
            State = state;
        }

        public State State { get; }
    }
}

namespace Melmedex.ProjectSchematic.Data
{
    public class SystemEntity : DataObject
    {
        public SystemEntity(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<DataReference> Components { get; } = new List<DataReference>();
    }

    public class ComponentEntity : DataObject
    {
        /// <param name="dataContainer">The data container that the component stands for.</param>
        public ComponentEntity(DataContainerReference dataContainer)
        {
            DataContainer = dataContainer;
        }

        public DataContainerReference DataContainer { get; }

        public ComponentSources Sources { get; } = new ComponentSources();

        public State State { get; set; }

        public State DisplayState { get; set; }
    }

    public class ComponentSources
    {
        private readonly List<ComponentSource> _sources = new List<ComponentSource>();

        public void Add(DataReference component, bool isMaster = true)
        {
            _sources.Add(new ComponentSource(component, isMaster));
        }

        public IEnumerable<ComponentSource> AllMasterSources()
        {
            return _sources.Where(source => source.IsMaster);
        }
    }

    public class ComponentSource
    {
        public ComponentSource(DataReference component, bool isMaster)
        {
            Component = component;
            IsMaster = isMaster;
        }

        public DataReference Component { get; }

        public bool IsMaster { get; }
    }
}

namespace Melmedex.ProjectSchematic.Queries
{
    public static class GetAllSystemsQuery
    {
        /// <summary>The container holding the schematic's systems and components.</summary>
        public static DataObjectContainer SchematicContainer { get; internal set; } = new DataObjectContainer("ProjectSchematic");

        public static IEnumerable<DataReference> InvokeAndWait()
        {
            return SchematicContainer.GetDataObjectsByType<SystemEntity>().Select(system => system.GetDataReference());
        }
    }
}

namespace Melmedex.Study.IoC
{
    public static class AimDependencyResolver
    {
        public static DependencyResolver Resolver { get; } = new DependencyResolver();
    }

    public class DependencyResolver
    {
        private readonly Dictionary<Type, object> _registered = new Dictionary<Type, object>();

        public void Register<T>(T instance)
        {
            _registered[typeof(T)] = instance;
        }

        public T Resolve<T>() where T : new()
        {
            return _registered.TryGetValue(typeof(T), out object instance) ? (T)instance : new T();
        }
    }
}

namespace Melmedex.Study.Common.ExtensionMethod
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
