using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Tasks.Groups;
using Melmedex.Study.Tasks.ProjectSchematicIntegration;
using Xunit;

// The host stand-in keeps the open project in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    /// <summary>Builds a study in the host stand-in: each test starts a new project.</summary>
    internal sealed class Study
    {
        public readonly DataObjectContainer Sim = DataContainerHelper.NewProject();

        /// <summary>
        /// TaskRepository.Instance is shared, and a static constructor runs once per type, so each
        /// task type is registered only once however many Study objects the tests create.
        /// </summary>
        static Study()
        {
            foreach (var type in new[] { "Geometry", "Meshing", "Structural" })
            {
                TaskRepository.Instance.Register(new TaskMetadata
                {
                    TaskMetadataIdentifier = type,
                    LongDisplayName = type + " Task",
                    AnchorObjectType = type + "Anchor",
                    GetInputModelMethod = task => GetIExecutionScopeQueryLogic.GetInputModel(Anchor(task))?.GetDataReference(),
                    GetInputMeshMethod = task => GetIExecutionScopeQueryLogic.GetInputMesh(Anchor(task))?.GetDataReference(),
                });
            }
        }

        /// <summary>A task in its own container, with an anchor, an empty output and one predecessor group.</summary>
        public Task AddTask(string type, params Task[] predecessors)
        {
            // Each task gets its own container, so task.Container alone tells tasks apart when
            // components are mapped to them.
            var container = new DataObjectContainer(TaskContainerHelper.TaskContainerType);
            var anchor = container.Add(new UserObject(type + "Anchor"));
            var task = container.Add(new Task(type, anchor.GetDataReference()));
            container.Add(new TaskOutput());
            // Without predecessors no group is added, so the task has no groups at all rather than
            // one empty group.
            if (predecessors.Length > 0)
                task.AddPredecessorGroup(predecessors.Select(Ref).ToArray());
            // Registers the task with the shared task cache.
            TaskCacheClient.Instance.Add(task);
            return task;
        }

        /// <summary>Geometry, then Meshing after it, then Structural after that.</summary>
        public (Task Geometry, Task Meshing, Task Structural) AddChain()
        {
            var geometry = AddTask("Geometry");
            var meshing = AddTask("Meshing", geometry);
            return (geometry, meshing, AddTask("Structural", meshing));
        }

        public TaskGroup AddGroup(params Task[] tasks)
        {
            // The group lives in the project container, and the tasks are added in the order they
            // are given.
            var group = Sim.Add(new TaskGroup());
            foreach (var task in tasks)
                group.Add(task);
            return group;
        }

        public static UserObject Anchor(Task task) => task.Anchor.Bind<UserObject>();

        /// <summary>
        /// Single throws unless the container holds exactly one TaskOutput, which is what AddTask
        /// creates.
        /// </summary>
        public static TaskOutput Output(Task task) => task.Container.GetDataObjectsByType<TaskOutput>().Single();

        public static UserObject Child(UserObject parent, string type, string kind = null) => parent.AddChild(new UserObject(type) { Kind = kind });

        public static DataReference Ref(DataObject dataObject) => dataObject.GetDataReference();

        public static DataReference[] Refs(params DataObject[] dataObjects) => dataObjects.Select(Ref).ToArray();

        public static IQueryContext Ctx => CurrentContext.AsQueryContext;
    }
}
