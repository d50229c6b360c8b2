/*
 * Finds a task's group by scanning every task group in the project, and builds on that lookup to
 * move tasks between groups and to list a group's outside predecessors. Each group lookup is a
 * full pass over the project's groups.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Tasks.Groups;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public class TaskGroupQueryLogic
    {
        internal static void MoveTaskToTaskGroup(Task task, TaskGroup newTaskGroup)
        {
            TaskGroup oldTaskGroup = GetTaskGroupForTask(task);
            // Moving a task into the group it already belongs to does nothing; for a task in no
            // group the old group is null, so the task is only added.
            if (oldTaskGroup == newTaskGroup)
            {
                return;
            }

            newTaskGroup.Add(task);

            if (oldTaskGroup != null)
            {
                oldTaskGroup.Remove(task);
                // A group left with no tasks is deleted under a write lock on its container.
                if (!oldTaskGroup.GetTasks().Any())
                {
                    using (CurrentContext.AsWriteContext.ContainerWriteLock(oldTaskGroup.Container.ContainerReference))
                    {
                        oldTaskGroup.Container.DeleteDataObject(oldTaskGroup);
                    }
                }
            }
        }

        internal static DataObjectContainer GetTaskGroupContainer()
        {
            return DataContainerHelper.GetASimDataContainer();
        }

        internal static bool IsTaskInAnyGroup(Task task)
        {
            return GetTaskGroupForTask(task) != null;
        }

        public static TaskGroup GetTaskGroupForTask(Task task)
        {
            TaskGroup ret;
            return TryGetTaskGroupForTask(task, out ret) ? ret : null;
        }

        internal static bool TryGetTaskGroupForTask(Task task, out TaskGroup group)
        {
            // The first group enumerated whose HasTask accepts the task is returned, so only one
            // group is ever reported.
            foreach (var curGroup in ProjectQueryLogic.GetAllTaskGroupsInProject())
            {
                if (curGroup.HasTask(task))
                {
                    group = curGroup;
                    return true;
                }
            }
            group = null;

            return false;
        }

        /// <summary>
        /// Returns tasks, not task groups.
        /// </summary>
        /// <param name="group">The task group to return tasks for.</param>
        /// <returns>Tasks registered as predecessors of the passed task group</returns>
        public static IEnumerable<Task> FindPredecessorsToTaskGroup(TaskGroup group)
        {
            var result = new List<Task>();
            foreach (DataReference dr in group.GetTasks().SelectMany(task => task.Predecessors))
            {
                Task task;
                // References that don't bind as tasks, or that point inside the group, are
                // skipped; duplicates stay, so two group tasks sharing a predecessor yield it
                // twice.
                if (dr.TryBind(out task) && !group.HasTask(task))
                {
                    result.Add(task);
                }
            }
            return result;
        }
    }
}
