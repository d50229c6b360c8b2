// Host stand-in: the study's services (task cache, containers, kinds, states, scopes, tables, commands).
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.DataSpecs;
using Melmedex.Core.Units;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Post;
using Melmedex.Study.Core.Common.SimulationStep;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.TableData;

namespace Melmedex.Study.Core
{
    public static class ContainerLockHelper
    {
        public static System.IDisposable TakeReadLockIfNecessary(this DataContainerReference container)
        {
            return container.ReadLock();
        }
    }

    public class TaskCacheClient
    {
        private readonly List<Task> _tasks = new List<Task>();

        public static TaskCacheClient Instance { get; internal set; } = new TaskCacheClient();

        public void Add(Task task)
        {
            _tasks.Add(task);
        }

        public IEnumerable<Task> GetAllTasks()
        {
            return _tasks.ToList();
        }

        /// <summary>Finds the task whose anchor is the given reference.</summary>
        public bool TryGetTask(DataReference anchorReference, out Task task)
        {
            task = _tasks.FirstOrDefault(t => t.Anchor == anchorReference);
            return task != null;
        }
    }

    public static class DataContainerHelper
    {
        private static DataObjectContainer _simDataContainer;

        /// <summary>The study's simulation data container; null when no study is open.</summary>
        public static DataObjectContainer GetASimDataContainer()
        {
            return _simDataContainer;
        }

        /// <summary>Opens a new project: a new simulation data container, an empty task cache and an empty schematic.</summary>
        public static DataObjectContainer NewProject()
        {
            TaskCacheClient.Instance = new TaskCacheClient();
            GetAllSystemsQuery.SchematicContainer = new DataObjectContainer("ProjectSchematic");
            return _simDataContainer = new DataObjectContainer("SimulationData");
        }
    }

    public static class TypeCategoryManager
    {
        public static bool IsKind(DataObject dataObject, string kind)
        {
            return dataObject is UserObject userObject && userObject.GetKind() == kind;
        }
    }

    /// <summary>What a user object runs in: solver settings, post provider and ordered solution steps.</summary>
    public class ExecutionScope
    {
        private readonly SolverSettings _solverSettings;
        private readonly PostProvider _postProvider;

        public ExecutionScope(SolverSettings solverSettings = null, PostProvider postProvider = null)
        {
            _solverSettings = solverSettings;
            _postProvider = postProvider;
        }

        public List<SolutionStep> Steps { get; } = new List<SolutionStep>();

        public SolverSettings GetSolverSettings()
        {
            return _solverSettings;
        }

        public PostProvider GetPostProvider()
        {
            return _postProvider;
        }
    }
}

namespace Melmedex.Study.Core.ExtensionMethods
{
    public static class DataObjectExtensions
    {
        public static DataReference GetDataReference(this DataObject dataObject)
        {
            return new DataReference(dataObject.Container.ContainerReference, dataObject.Id);
        }
    }
}

namespace Melmedex.Study.Core.State
{
    public enum ValidationState
    {
        UpToDate,
        Obsolete,
        Invalid
    }

    public enum GeneratedDataState
    {
        UpToDate,
        Obsolete,
        Interrupted
    }

    /// <summary>The states are declared from best to worst.</summary>
    public static class StateHelper
    {
        public static bool IsWorseThan(ValidationState state, ValidationState other)
        {
            return state > other;
        }

        public static bool IsWorseThan(GeneratedDataState state, GeneratedDataState other)
        {
            return state > other;
        }
    }
}

namespace Melmedex.Study.Core.Project
{
    public static class GlobalObjectsHelper
    {
        /// <summary>The user objects held directly in the simulation data container whose type hierarchy holds the type.</summary>
        public static IEnumerable<UserObject> GetObjects(string typeString)
        {
            var container = DataContainerHelper.GetASimDataContainer();
            if (container == null)
                return Enumerable.Empty<UserObject>();
            return container.GetDataObjectsByType<UserObject>().Where(o => o.TypeSpec.TypeHierarchy.Contains(typeString));
        }
    }
}

namespace Melmedex.Study.Core.Contracts.DynamicCommands
{
    public static class NonExtensibleOperationValidator
    {
        private static readonly HashSet<(string Operation, string TypeString)> Disabled = new HashSet<(string, string)>();

        public static void DisableOperationForType(string operationName, string typeString)
        {
            Disabled.Add((operationName, typeString));
        }

        public static bool IsOperationEnabled(string operationName, IEnumerable<UserObject> selection)
        {
            return !selection.Any(o => Disabled.Contains((operationName, o.TypeString)));
        }
    }

    public static class NonExtensibleRequiredDynamicCommand
    {
        public const string DuplicateTaskCommandName = "DuplicateTask";
    }
}

namespace Melmedex.Study.Core.Gui
{
    public class ExtensionGuiInformationAttribute : SpecExtensionAttribute
    {
        public bool AllowFactoring { get; set; }
    }
}

namespace Melmedex.Study.Core.TableData
{
    public interface ITable2
    {
    }

    public class Table : ITable2
    {
        public List<TableColumn> Columns { get; } = new List<TableColumn>();

        public int RowCount { get; private set; }

        public void AddColumn(string name, string quantityName)
        {
            Columns.Add(new TableColumn(name, quantityName));
        }

        public void AddRow()
        {
            RowCount++;
        }

        public void SetColumnData(int index, IList<Quantity> data)
        {
            Columns[index].Data = data.ToList();
        }
    }

    public class TableColumn
    {
        public TableColumn(string name, string quantityName)
        {
            Name = name;
            QuantityName = quantityName;
        }

        public string Name { get; }

        public string QuantityName { get; }

        public List<Quantity> Data { get; set; } = new List<Quantity>();
    }

    /// <summary>Holds evaluated tabular data per object and property, and answers for it.</summary>
    public class TabularDataSource
    {
        private readonly Dictionary<(UserObject, string), Table> _tables = new Dictionary<(UserObject, string), Table>();

        public void SetTabularData(UserObject userObject, string memberPath, Table table)
        {
            _tables[(userObject, memberPath)] = table;
        }

        public bool CanProvideTabularDataForProperty(UserObject userObject, string memberPath)
        {
            return _tables.ContainsKey((userObject, memberPath));
        }

        public object GetTabularDataDomainForProperty(UserObject userObject, string memberPath)
        {
            return _tables.TryGetValue((userObject, memberPath), out Table table) ? table : null;
        }
    }
}

namespace Melmedex.Study.Core.SolverManager
{
    public class SolverProxy : TabularDataSource
    {
    }
}

namespace Melmedex.Study.Core.Helpers
{
    public static class TableHelper
    {
        /// <summary>Converts every quantity of the table to its quantity's user unit.</summary>
        public static Table SetQuantitiesToUserUnits(Table table)
        {
            foreach (var column in table?.Columns ?? Enumerable.Empty<TableColumn>())
            {
                column.Data = column.Data.Select(q => q == null ? null : UnitsManager.ToUserUnit(q)).ToList();
            }
            return table;
        }
    }
}
