using Melmedex.Core.Commands;
using Melmedex.Core.Concurrency;
using Melmedex.Core.DataModel;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.Project;
using Melmedex.Study.Tasks.Groups;
using System.Collections.Generic;
using System.Linq;

using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// Logic for project-level task and task group queries.
    /// </summary>
    public class ProjectQueryLogic
    {
        /// <summary>
        /// Gets references to all top-level tasks in the project's root component.
        /// </summary>
        /// <param name="context">The IQueryContext</param>
        /// <returns>A list of references to the top-level tasks in the project's root component in no particular order.</returns>
        public static IEnumerable<DataReference> GetAllTaskReferencesInProject(IQueryContext context)
        {
            // Tasks come from the task cache, not from reading the project, and the context is not
            // used here.
            return GetAllTasksInProject().Select(task => task.GetDataReference());
        }

        /// <summary>
        /// Gets references to all top-level tasks in the project's root component that are not children of task groups and all top-level task group references in the project's root component.
        /// </summary>
        /// <param name="context">The IQueryContext.</param>
        /// <returns>
        /// A list of references to the top-level tasks in the project's root component that are not children of task groups and all top-level task groups in the project's root component in no particular order.
        /// </returns>
        public static IEnumerable<DataReference> GetAllTaskGroupReferencesAndTaskReferencesInProject(IQueryContext context)
        {
            var taskGroupList = GetAllTaskGroupsInProject().Select(taskgroup => taskgroup.GetDataReference()).ToList();
            var taskList = GetAllTasksInProjectNotInATaskGroup().Select(task => task.GetDataReference()).ToList();
            // Both lists are built eagerly, so the result is a snapshot taken at call time. Groups
            // come first, then ungrouped tasks.
            return taskGroupList.Concat(taskList);
        }

        /// <summary>
        /// Gets references to all top-level root tasks (tasks that have no predecessors) in the project's root component.
        /// </summary>
        /// <param name="context">The IQueryContext.</param>
        /// <returns>
        /// A list of references to the top-level root tasks (tasks that have no predecessors) in the project's root component in no particular order.
        /// </returns>
        public static IEnumerable<DataReference> GetAllRootTasksInProject(IQueryContext context)
        {
            var rootTasks = new List<DataReference>();

            foreach (var task in TaskCacheClient.Instance.GetAllTasks())
            {
                // Only direct predecessors are checked; a task with none is a root.
                if (!task.Predecessors.Any())
                {
                    rootTasks.Add(task.GetDataReference());
                }
            }

            return rootTasks;
        }

        /// <summary>
        /// Gets references to all leaf tasks (tasks that are not used as predecessors of other tasks) in the project's root component.
        /// </summary>
        /// <param name="context">The IQueryContext</param>
        /// <returns>A list of references to all leaf tasks (tasks that are not used as predecessors of other tasks)
        /// in the project's root component in no particular order.</returns>
        public static IEnumerable<DataReference> GetAllLeafTasksInProject(IQueryContext context)
        {
            return FindLeafTasks(context, GetAllTaskReferencesInProject(context));
        }

        /// <summary>
        /// Gets references to all leaf tasks or task groups (tasks that are not used as predecessors of other tasks or task groups) in the project's root component.
        /// </summary>
        /// <param name="context">The IQueryContext.</param>
        /// <returns>
        /// A list of references to all leaf tasks or task groups (tasks that are not used as predecessors of other tasks or task groups) in the project's root component in no particular order.
        /// </returns>
        public static IEnumerable<DataReference> GetAllLeafTasksOrTaskGroupsInProject(IQueryContext context)
        {
            var taskOrTaskGroupReferences = GetAllTaskGroupReferencesAndTaskReferencesInProject(context);
            return FindLeafTasksOrTaskGroups(taskOrTaskGroupReferences);
        }

        /// <summary>
        /// Gets references to all leaf tasks in the project's root component that have the given task in its predecessor chain.
        /// </summary>
        /// <param name="context">The IQueryContext.</param>
        /// <param name="referenceOfTaskToFind">The DataReference to the task to search leaf tasks' predecessor chains for.</param>
        /// <returns>A list of references to all leaf tasks in the project's root component that have the given task in its predecessor chain.</returns>
        public static IEnumerable<DataReference> GetLeafTasksWithGivenTaskInPredecessorChain(IQueryContext context, DataReference referenceOfTaskToFind)
        {
            var result = new List<DataReference>();

            var leafTaskReferences = GetAllLeafTasksInProject(context);

            Task taskToFind;
            using (ContainerLockHelper.TakeReadLockIfNecessary(referenceOfTaskToFind.Container))
            {
                // Bound under a read lock so that reference equality with bound leaf and
                // predecessor tasks below is meaningful.
                taskToFind = context.Project.Bind<Task>(referenceOfTaskToFind);
            }

            foreach (var leafTaskReference in leafTaskReferences)
            {
                Task leafTask;
                using (ContainerLockHelper.TakeReadLockIfNecessary(leafTaskReference.Container))
                {
                    leafTask = context.Project.Bind<Task>(leafTaskReference);
                }
                // A leaf that is itself the given task also counts, since the chain check starts
                // with equality.
                if (HasGivenTaskInPredecessorChain(context, taskToFind, leafTask))
                    result.Add(leafTaskReference);
            }

            return result;
        }

        /// <summary>
        /// Gets all top-level task groups in the project's root component.
        /// </summary>
        /// <returns>A list of the top-level task groups in the project's root component in no particular order.</returns>
        public static IEnumerable<TaskGroup> GetAllTaskGroupsInProject()
        {
            var taskGroupContainer = TaskGroupQueryLogic.GetTaskGroupContainer();

            // With no group container, an empty array is returned rather than null.
            return taskGroupContainer != null
                                  ? taskGroupContainer.GetDataObjectsByType<TaskGroup>()
                                  : new TaskGroup[0];
        }

        /// <summary>
        /// Gets all top-level tasks in the project's root component.
        /// </summary>
        /// <returns>A list of the top-level tasks in the project's root component in no particular order.</returns>
        public static IEnumerable<Task> GetAllTasksInProject()
        {
            return TaskCacheClient.Instance.GetAllTasks();
        }

        /// <summary>
        /// Gets all top-level tasks in the project's root component of a specific type.
        /// </summary>
        /// <returns>A list of the top-level tasks in the project's root component of a specific type in no particular order.</returns>
        public static IEnumerable<Task> GetAllTasksInProjectOfType(string taskType)
        {
            return GetAllTasksInProject().Where(t => t.TaskType == taskType);
        }

        /// <summary>
        /// Gets all top-level tasks in the project's root component that are not children of task groups.
        /// </summary>
        /// <returns>A list of the top-level tasks in the project's root component that are not children of task groups in no particular order.</returns>
        internal static IEnumerable<Task> GetAllTasksInProjectNotInATaskGroup()
        {
            return GetAllTasksInProject().Where(task => !TaskGroupQueryLogic.IsTaskInAnyGroup(task));
        }


        /// <returns>True if the task has the given task in its predecessor chain, false otherwise.</returns>
        private static bool HasGivenTaskInPredecessorChain(IQueryContext context, Task taskToFind, Task taskToTraversePredecessorChain)
        {
            // Reference equality of bound tasks; this relies on binding the same reference giving
            // the same instance. A cycle in predecessors would recurse without end.
            if (taskToTraversePredecessorChain == taskToFind)
            {
                //The task is the task to find.
                return true;
            }

            foreach (var predecessorTaskRef in taskToTraversePredecessorChain.Predecessors)
            {
                Task task;
                using (ContainerLockHelper.TakeReadLockIfNecessary(predecessorTaskRef.Container))
                {
                    task = context.Project.Bind<Task>(predecessorTaskRef);
                }
                if (task == taskToFind)
                    return true;
                if (HasGivenTaskInPredecessorChain(context, taskToFind, task))
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Determines whether the given UserObject is an anchor object for any task in task cache.
        /// </summary>
        /// <param name="possibleAnchorObject">The UserObject.</param>
        /// <returns>True if the UserObject is an anchor object for a task, false otherwise.</returns>
        public static bool IsAnchorObjectForAnyTask(UserObject possibleAnchorObject)
        {
            return IsAnchorObjectForAnyTask(possibleAnchorObject.GetDataReference());
        }

        /// <summary>
        /// Determines whether the given UserObject is an anchor object for any task in task cache.
        /// </summary>
        /// <param name="possibleAnchorObjectReference">The reference to the UserObject.</param>
        /// <returns>True if the UserObject is an anchor object for a task, false otherwise.</returns>
        public static bool IsAnchorObjectForAnyTask(DataReference possibleAnchorObjectReference)
        {
            foreach (var task in TaskCacheClient.Instance.GetAllTasks())
            {
                if (task.Anchor == possibleAnchorObjectReference)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns if a task is contained in a given task group.
        /// </summary>
        /// <param name="taskReference"> Task reference.</param>
        /// <param name="taskOrTaskGroupReference"> Task group or task reference.</param>
        /// <returns> True if there exists a task-task group link between the task and the task group.</returns>
        private static bool IsTaskInTaskGroup(DataReference taskReference, DataReference taskOrTaskGroupReference)
        {
            Task task;
            TaskGroup taskGroup;
            // Fails quietly to false when either reference cannot be bound, for example when the
            // second is a plain task.
            return taskReference.TryBind(out task) && taskOrTaskGroupReference.TryBind(out taskGroup) && taskGroup.HasTask(task);

        }

        /// <summary>
        /// Finds the leaf tasks from the given task references and returns their references.
        /// </summary>
        /// <param name="context">The IQueryContext.</param>
        /// <param name="taskReferences">The DataReferences to the tasks to find leaf tasks from.</param>
        /// <returns>A list of references to the leaf tasks.</returns>
        private static IEnumerable<DataReference> FindLeafTasks(IQueryContext context, IEnumerable<DataReference> taskReferences)
        {
            var leafTaskReferences = new List<DataReference>();
            var taskReferencesList = taskReferences.ToList();
            foreach (var possibleLeafReference in taskReferencesList)
            {
                var isUsedAsPredecessor = false;
                foreach (var otherReference in taskReferencesList)
                {
                    if (otherReference != possibleLeafReference)
                    {
                        Task otherTask;
                        using (ContainerLockHelper.TakeReadLockIfNecessary(otherReference.Container))
                        {
                            otherTask = context.Project.Bind<Task>(otherReference);
                        }
                        // A reference is added as a leaf only when no other task lists it as a
                        // predecessor. The check is quadratic in task count.
                        isUsedAsPredecessor = otherTask.Predecessors.Any(predecessorReference => predecessorReference == possibleLeafReference);
                        if (isUsedAsPredecessor)
                            break;
                    }
                }
                if (!isUsedAsPredecessor)
                    leafTaskReferences.Add(possibleLeafReference);
            }
            return leafTaskReferences;
        }

        /// <summary>
        /// Finds the leaf tasks or task groups from the given task or task group references and returns their references.
        /// </summary>
        /// <param name="taskOrTaskGroupReferences">The DataReferences to the task or task groups to find leaf tasks or task groups from.</param>
        /// <returns>A list of references to the leaf tasks or task groups.</returns>
        private static IEnumerable<DataReference> FindLeafTasksOrTaskGroups(IEnumerable<DataReference> taskOrTaskGroupReferences)
        {
            var leafTaskReferences = new List<DataReference>();
            var taskReferencesList = taskOrTaskGroupReferences.ToList();
            foreach (var possibleLeafReference in taskReferencesList)
            {
                var isUsedAsPredecessor = false;
                foreach (var otherReference in taskReferencesList)
                {
                    if (otherReference != possibleLeafReference)
                    {
                        foreach (var predecessorReference in TaskGraphManagementQueryLogic.GetPredecessorsOfTaskOrTaskGroup(otherReference))
                        {
                            // A group counts as used when any of its member tasks is a predecessor
                            // of another entry, not only the group reference itself.
                            if (predecessorReference == possibleLeafReference || IsTaskInTaskGroup(predecessorReference, possibleLeafReference))
                            {
                                isUsedAsPredecessor = true;
                                break;
                            }
                        }

                        if (isUsedAsPredecessor)
                            break;
                    }
                }
                if (!isUsedAsPredecessor)
                    leafTaskReferences.Add(possibleLeafReference);
            }
            return leafTaskReferences;
        }

        /// <summary>
        /// Finds the true-leaf tasks from the given task group,
        /// i.e. tasks depended on by no other task in the group.
        /// </summary>
        /// <param name="taskGroup">Group of tasks in which the leaf tasks `must` exist.</param>
        public static IEnumerable<Task> FindLeafTasksInGroup(TaskGroup taskGroup)
        {
            // Pick true leaf tasks inside the group
            var tasksThatDependOnOtherTasksInGroup = new List<Task>();
            foreach (var task in taskGroup)
            {
                // Predecessors outside the group are also collected; Except ignores them since
                // they are not in the group.
                var targetTasks = task.Predecessors.Select(taskReference => taskReference.Bind<Task>());
                tasksThatDependOnOtherTasksInGroup.AddRange(targetTasks);
            }

            // Except also removes duplicates, so each leaf task appears once.
            return taskGroup.Except(tasksThatDependOnOtherTasksInGroup);
        }

    }
}
