using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.Study.Common.ExtensionMethod;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.IoC;
using Melmedex.Study.Tasks.ProjectSchematicIntegration;
using Melmedex.Study.Tasks.ProjectSchematicIntegration.Adapters;
using DataContainerReference = Melmedex.Core.DataModel.ProjectSystem.DataContainerReference;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    using Melmedex.ProjectSchematic.UiModel;
    using Melmedex.Study.Core.Common;
    /// <summary>
    /// The task project schematic query logic.
    /// </summary>
    public class TaskProjectSchematicQueryLogic
    {
        readonly ProjectSchematicQueryAdapter _projectSchematicQueryAdapter;


        /// <summary>
        /// Initializes a new instance of the TaskProjectSchematicQueryLogic class.
        /// </summary>
        public TaskProjectSchematicQueryLogic()
        {
            // The parameterless constructor gets the adapter from the dependency resolver. Tests
            // can pass their own adapter through the internal constructor instead.
            _projectSchematicQueryAdapter = AimDependencyResolver.Resolver.Resolve<ProjectSchematicQueryAdapter>();
        }

        #region Static methods

        /// <summary>
        /// Queries the component state for the task given a data container.
        /// </summary>
        /// <param name="containerForTask">The container for a given task.</param>
        /// <returns>The component state of the task.</returns>
        public static ComponentState GetComponentStateForTask(DataObjectContainer containerForTask)
        {
            // The component state is derived from two task states: whether the task is valid and
            // the state of its generated data.
            var task = TaskContainerHelper.GetTaskForContainer(containerForTask);

            return
                TaskStateToComponentStateMapper.MapState(
                    task.GetValidationState(),
                    task.GetGeneratedDataState());
        }

        /// <summary>
        /// Queries the component state for the given task data container reference.
        /// </summary>
        /// <param name="containerReferenceForTask">The container reference for a given task.</param>
        /// <returns>The component state of the task.</returns>
        public static ComponentState GetComponentStateForTask(DataContainerReference containerReferenceForTask)
        {
            var task = TaskContainerHelper.GetTaskForContainer(containerReferenceForTask);

            return
                TaskStateToComponentStateMapper.MapState(
                    task.GetValidationState(),
                    task.GetGeneratedDataState());
        }

        /// <summary>
        /// Queries the downstream external components for a list of given task dr.
        /// </summary>
        /// <param name="tasks">The list of given tasks.</param>
        /// <returns>A dictionary that maps each dr to its list of downstream childrens in source-target order.</returns>
        public static IDictionary<DataReference, IList<DataReference>> GetDownstreamExternalComponents(IEnumerable<DataReference> tasks)
        {
            // Tasks with no downstream component get no entry, so callers must handle missing
            // keys, not just empty lists.
            var result = new Dictionary<DataReference, IList<DataReference>>();

            //Obtain Systems in P.S
            var systems = GetAllSystemsQuery.InvokeAndWait();
            var foundTask = new Dictionary<DataReference, DataReference>();
            foreach (var drSystem in systems)
            {
                SystemEntity systemEntity;
                List<DataReference> components;
                using (drSystem.Container.ReadLock())
                {
                    systemEntity = drSystem.Bind<SystemEntity>();
                    // The system named "Study" is skipped by its name, so its own components never
                    // appear as downstream children.
                    if (systemEntity.Name == "Study")
                    {
                        //SKIP STUDY SYSTEM
                        continue;
                    }

                    // The component list is captured under the lock and walked after the lock is
                    // released.
                    components = systemEntity.Components;
                }

                foreach (var drComponent in components)
                {
                    //When foundTask is empty, search for all task components in P.S
                    if (foundTask.IsEmpty())
                    {
                        foreach (var drTask in tasks)
                        {
                            var component = GetComponentReferenceForTaskReference(drTask);
                            // If two tasks map to the same component, the later task overwrites
                            // the earlier one, so the earlier task gets no children.
                            foundTask[component] = drTask;
                        }
                    }

                    using (drComponent.Container.ReadLock())
                    {
                        // Only master sources are checked. A component that takes input from a
                        // task's component through any other kind of source is not counted as
                        // downstream.
                        foreach (var componentSource in drComponent.Bind<ComponentEntity>().Sources.AllMasterSources())
                        {
                            DataReference sourceComponent = componentSource.Component;
                            if (foundTask.TryGetValue(sourceComponent, out DataReference task))
                            {
                                if (!result.TryGetValue(task, out IList<DataReference> childrenList))
                                {
                                    childrenList = new List<DataReference>();
                                    result[task] = childrenList;
                                }

                                // Children are added in the order systems and components are
                                // visited. A component with two master sources from the same task
                                // would be added twice.
                                childrenList.Add(drComponent);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region Constructor for IoC injection

        internal TaskProjectSchematicQueryLogic(ProjectSchematicQueryAdapter projectSchematicQueryAdapter)
        {
            _projectSchematicQueryAdapter = projectSchematicQueryAdapter;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Queries the component corresponding to the given task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The ProjectSchematic component DataReference.</returns>
        public DataReference GetComponentForTask(Task task)
        {
            return
                _projectSchematicQueryAdapter.GetComponentsForContainer(task.Container.ContainerReference)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Queries the component corresponding to the given task dr.
        /// </summary>
        /// <param name="task">The dr of the task.</param>
        /// <returns>The ProjectSchematic component DataReference.</returns>
        public DataReference GetComponentForTask(DataReference task)
        {
            // When a container maps to several components, only the first is used; when it maps to
            // none, the result is null.
            return _projectSchematicQueryAdapter.GetComponentsForContainer(task.Container).FirstOrDefault();
        }

        /// <summary>
        /// Queries the task corresponding to the given component DataReference.
        /// </summary>
        /// <param name="component">The component DataReference.</param>
        /// <returns>The task DataReference.</returns>
        internal DataReference GetTaskForComponent(DataReference component)
        {
            // This assumes the component's container holds a task. For a component that isn't a
            // task, the result depends on the helper.
            return
                TaskContainerHelper.GetTaskForContainer(
                    _projectSchematicQueryAdapter.GetContainerForComponent(component)).GetDataReference();
        }

        /// <summary>
        /// Queries the ProjectSchematic for compatible providers for the given component in the context of its current system.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>
        /// The readonly collection of DataReferences with current state for both source and target components,
        /// excluding the original component.
        /// </returns>
        public ReadOnlyCollection<DataReference> GetProviderCandidatesForComponentInSystem(DataReference component)
        {
            return _projectSchematicQueryAdapter.GetProviderCandidatesForComponentInSystem(component);
        }

        /// <summary>
        /// Queries the task corresponding to a given DataReference.
        /// </summary>
        /// <param name="taskDataReference">The task DataReference.</param>
        /// <param name="displayStateMatters">true if the upstream task is interrupted (i.e. displaystate = interrupted), else false.</param>
        /// <returns>
        /// The upstream task DataReferenceSet for the given dr.
        /// </returns>
        public DataReferenceSet GetUpstreamInterruptedTasks(DataReference taskDataReference,
            bool displayStateMatters = true)
        {
            DataReference component = GetComponentForTask(taskDataReference);
            var upstreamComponentDataReferences =
                _projectSchematicQueryAdapter.GetInterruptedUpstreamComponents(component);
            var upstreamTaskDataReferences = new List<DataReference>();
            foreach (var upstreamComponentDataReference in upstreamComponentDataReferences)
            {
                // Upstream components whose container isn't a task container, such as external
                // ones, are dropped before the state check.
                if (TaskContainerHelper.IsTaskContainerType(
                    _projectSchematicQueryAdapter.GetContainerForComponent(upstreamComponentDataReference).Type))
                {
                    // When displayStateMatters is false, every interrupted upstream task component
                    // is returned. When it is true, a component must also show Interrupted as its
                    // display state.
                    if (!displayStateMatters ||
                        _projectSchematicQueryAdapter.GetComponentDisplayState(upstreamComponentDataReference).State ==
                        Melmedex.ProjectSchematic.State.Interrupted)
                    {
                        upstreamTaskDataReferences.Add(upstreamComponentDataReference);
                    }
                }
            }

            // The component references are mapped back to task references only after filtering, so
            // the set holds tasks, not components.
            return new DataReferenceSet(upstreamTaskDataReferences.Select(GetTaskForComponent));
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Queries the component DataReference corresponding to the given task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The component DataReference.</returns>
        public static DataReference GetComponentReferenceForTask(Task task)
        {
            // Each static helper creates a new instance, so each call resolves the adapter again.
            return new TaskProjectSchematicQueryLogic().GetComponentForTask(task);
        }

        /// <summary>
        /// Queries the component DataReference corresponding to the given task.
        /// </summary>
        /// <param name="task">The task DataReference.</param>
        /// <returns>The component DataReference.</returns>
        public static DataReference GetComponentReferenceForTaskReference(DataReference task)
        {
            return new TaskProjectSchematicQueryLogic().GetComponentForTask(task);
        }

        /// <summary>
        /// Queries the task DataReference corresponding to the given component.
        /// </summary>
        /// <param name="component">The component DataReference.</param>
        /// <returns>The task DataReference.</returns>
        public static DataReference GetTaskReferenceForComponentReference(DataReference component)
        {
            return new TaskProjectSchematicQueryLogic().GetTaskForComponent(component);
        }

        /// <summary>
        /// Queries for evaluating if ANY upstream component/task needs updating.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The boolean result.</returns>
        public static bool AnyUpstreamComponentRequiresModifications(Task task)
        {
            // This is a depth-first search. It returns true at the first predecessor found needing
            // an update, checking each predecessor before its own ancestors. A task reached
            // through several paths is checked again on each path, and the code has no guard
            // against cycles.
            foreach (var predecessor in task.Predecessors)
            {
                if (GetComponentStateForTask(predecessor.Container).State == Melmedex.ProjectSchematic.State.RequiresUpdate)
                {
                    return true;
                }
                // A predecessor only leads to recursion when it does not itself need an update.
                if (AnyUpstreamComponentRequiresModifications(predecessor.Bind<Task>()))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
