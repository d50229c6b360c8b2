using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Study.Core;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Tasks.Groups;
using Melmedex.Utilities;
using Melmedex.Utilities.Collections;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// Provides common query functionality.
    /// </summary>
    public static class TaskGraphManagementQueryLogic
    {
        /// <summary>
        /// Get all tasks that come after the specified task in the graph, where a task in the context of this method is a DataReference
        /// in the SimulationDataContainer that has DataType = SimulationTaskProxyDataType. The mechanics are:
        /// 1) get all tasks in the SimulationDataContainer,
        /// 2) for each task in the SimulationDataContainer, check its predecessors, and if selectedContainer is in the predecessors,
        ///    add the task to a list,
        /// 3) return that list.
        /// </summary>
        /// <param name="context"> The context argument provides the same functionality as the managers argument in Equals, i.e.,
        /// it holds all the features available to a command - file, data, view, etc.. features. </param>
        /// <returns> A list of data references in the SimulationDataContainer that have SimulationJobProxy data type whose Predecessors
        /// collection has the selectedContainer's object Id. </returns>
        public static IEnumerable<DataReference> GetSuccessors(IQueryContext context, DataReference selectedTask)
        {
            var retval = new List<DataReference>();
            // Every task in the project is bound and scanned, so one call costs a pass over all
            // tasks; successors are found by searching predecessor lists because no successor list
            // is kept.
            var taskReferences = ProjectQueryLogic.GetAllTaskReferencesInProject(context);
            foreach (var taskReference in taskReferences)
            {
                Task task;
                // The bind happens under the container's read lock; only the bind is covered, and
                // the predecessor list is read after the lock is released.
                using (taskReference.Container.TakeReadLockIfNecessary())
                {
                    task = context.Project.Bind<Task>(taskReference);
                }
                // A task is added once for each time the selected task appears in its predecessor
                // list, so a duplicated predecessor entry gives a duplicated successor.
                retval.AddRange(task.Predecessors.Where(predecessor => predecessor == selectedTask).Select(predecessor => taskReference));
            }
            return retval;
        }

        /// <summary>
        /// Return a list of all downstream simulation processes for a specified task or task group. The mechanics are:
        /// 1) use GetSuccessors() to get all SimulationTaskProxy DataReferences that come after the SimTaskProxy for selectedContainer,
        /// 2) if the resulting list is empty, return a list containing selectedContainer.
        /// 3) for each SimulationTaskProxy DataReference in the list, repeat steps 1-3 with that SimTaskProxy DataRef,
        ///    substituting it for selectedContainer, and accumulating the simulation process lists as you go.
        /// 4) return the accumulated list of downstream containers.
        /// </summary>
        /// <param name="context"> The context argument provides the same functionality as the managers argument in Equals, i.e.,
        /// it holds all the features available to a command - file, data, view, etc.. features. </param>
        /// <param name="taskReference"> The data reference of selected Container. </param>
        /// <param name="lockedContainer"> The data container that has an existing lock. </param>
        public static IEnumerable<DataReference> GetSimulationProcessesForTask(IQueryContext context, DataReference taskReference, DataContainerReference lockedContainer)
        {
            // Recursion follows successor edges down to tasks with no successors; the result holds
            // only those end tasks, not the tasks passed on the way.
            List<DataReference> successors = GetSuccessors(context, taskReference).ToList();
            if (!successors.Any())
            {
                // An end task stands for its own simulation process, so the start reference itself
                // is returned when nothing follows it.
                return ListOperations.Create(taskReference);
            }
            List<DataReference> retval = new List<DataReference>();

            foreach (DataReference successor in successors)
            {
                // No visited set is kept, so an end task reached along two paths appears twice in
                // the result, and a cycle in the graph would recurse without end.
                retval.AddRange(GetSimulationProcessesForTask(context, successor, lockedContainer));
            }
            return retval;
        }

        public static IEnumerable<DataReference> GetFullSimulationProcessGraph(DataReference leafTask)
        {
            // Only a reference that binds as a task is walked; anything else, such as a task
            // group, gives an empty result.
            if (!leafTask.TryBind(out Task _))
            {
                return new List<DataReference>();
            }
            return WalkTaskChainBackwards(leafTask);
        }

        private static IEnumerable<DataReference> WalkTaskChainBackwards(DataReference leafTask)
        {
            if (leafTask == null || !leafTask.IsAlive)
            {
                // A null or no longer alive reference contributes nothing, which ends the backward
                // walk.
                return new HashSet<DataReference>();
            }

            HashSet<DataReference> myResult = new HashSet<DataReference>();

            // Predecessors are collapsed to their owning groups, so the walk moves through groups
            // as whole units.
            List<DataReference> predecessors = GetPredecessorsOfTaskOrTaskGroup(leafTask).ToList();

            foreach (DataReference task in predecessors)
            {
                // Shared ancestors are walked again along each path; the hash set only removes
                // duplicates from the result and does not shorten the walk.
                foreach (DataReference curTask in WalkTaskChainBackwards(task))
                {
                    myResult.Add(curTask);
                }
            }
            // The start reference is always part of its own chain, so a task with no predecessors
            // returns just itself.
            myResult.Add(leafTask);
            return myResult;
        }

        /// <summary>
        /// Returns the predecessors for the given task or task group, for task groups
        /// this will remove all tasks of the group and the coupling this task group adds
        /// to the project.
        /// </summary>
        public static DataReferenceSet GetPredecessorsOfTaskOrTaskGroup(DataReference taskOrTaskGroupReference)
        {
            Task taskOrTaskGroup;
            if (taskOrTaskGroupReference.TryBind(out taskOrTaskGroup))
            {
                // For a plain task, predecessors are returned with any grouped task replaced by
                // its group.
                return CollapseTasksAndTaskGroups(taskOrTaskGroup.Predecessors);
            }
            // what we have here is a task group
            List<DataReference> fullListOfPredecessors = new List<DataReference>();
            List<DataReference> tasksInGroup = new List<DataReference>();

            TaskGroup taskGroup;
            if (taskOrTaskGroupReference.TryBind(out taskGroup))
            {
                foreach (var task in taskGroup.GetTasks())
                {
                    // A group's predecessors are the union of its member tasks' predecessors.
                    fullListOfPredecessors.AddRange(task.Predecessors);
                    tasksInGroup.Add(task.GetDataReference());
                }
            }
        
            // Links between members of the same group are removed so that a group is not its own
            // predecessor, then the rest is collapsed to groups.
            return new DataReferenceSet(CollapseTasksAndTaskGroups(fullListOfPredecessors.Except(tasksInGroup)));
        }

        /// <summary>
        /// Expects the references to be task or task group references, exception otherwise.
        /// </summary>
        private static DataReferenceSet CollapseTasksAndTaskGroups(IEnumerable<DataReference> taskOrTaskGroupReferences)
        {
            Set<DataReference> resultSet = new Set<DataReference>();
            foreach (DataReference taskOrTaskGroupReference in taskOrTaskGroupReferences)
            {
                TaskGroup taskGroup;
                // A reference that binds as a group is kept as it is; any other reference must
                // bind as a task, or Bind throws.
                if (taskOrTaskGroupReference.TryBind(out taskGroup))
                {
                    resultSet.Add(taskOrTaskGroupReference);
                }
                else
                {
                    Task task = taskOrTaskGroupReference.Bind<Task>();
                    taskGroup = TaskGroupQueryLogic.GetTaskGroupForTask(task);
                    // A grouped task is replaced by its group; a set keeps one entry per group
                    // even when several of its members appear.
                    resultSet.Add(taskGroup != null ? taskGroup.GetDataReference() : task.GetDataReference());
                }
            }
            return new DataReferenceSet(resultSet);
        }

        public static IEnumerable<DataReference> GetSuccessorsOfTaskOrTaskGroup(IQueryContext context, DataReference taskOrTaskGroup)
        {
            HashSet<DataReference> retval = new HashSet<DataReference>();
            List<DataReference> taskOrTaskGroupReferencesToFindSuccessorsFor = new List<DataReference>();

            // Check if it take a task group, if so find the successors for all tasks in the group,
            // else if it is a task check if this task is in a task group if so find the successors for
            // all tasks in this group, fall back to the simple way where no task group is present,
            // if it is something else also do a fall back
            TaskGroup taskGroupToFindGroupSuccessorsFor;
            Task taskToFindGroupSuccessorsFor;
            // A grouped task is widened to all tasks of its group, so successors are those of the
            // group as a whole.
            if (taskOrTaskGroup.TryBind(out taskToFindGroupSuccessorsFor))
            {
                taskGroupToFindGroupSuccessorsFor = TaskGroupQueryLogic.GetTaskGroupForTask(taskToFindGroupSuccessorsFor);
                if (taskGroupToFindGroupSuccessorsFor == null)
                {
                    taskOrTaskGroupReferencesToFindSuccessorsFor.Add(taskOrTaskGroup);
                }
                else
                {
                    taskOrTaskGroupReferencesToFindSuccessorsFor.AddRange(taskGroupToFindGroupSuccessorsFor.GetTasks().Select(x => x.GetDataReference()));
                }
               
            }
            else if (taskOrTaskGroup.TryBind(out taskGroupToFindGroupSuccessorsFor))
            {
                taskOrTaskGroupReferencesToFindSuccessorsFor.AddRange(taskGroupToFindGroupSuccessorsFor.GetTasks().Select(x => x.GetDataReference()));
            }
            else
            {
                // A reference that is neither task nor group is still searched for as a
                // predecessor.
                taskOrTaskGroupReferencesToFindSuccessorsFor.Add(taskOrTaskGroup);
            }


            var allTaskReferences = ProjectQueryLogic.GetAllTaskReferencesInProject(context);
            
            foreach (var taskReference in allTaskReferences)
            {
                Task task;
                using (taskReference.Container.TakeReadLockIfNecessary())
                {
                    task = context.Project.Bind<Task>(taskReference);
                }
                // A task counts as a successor when any of its predecessors is one of the searched
                // references.
                if (task.Predecessors.Any(taskOrTaskGroupReferencesToFindSuccessorsFor.Contains))
                {
                    TaskGroup taskGroup = TaskGroupQueryLogic.GetTaskGroupForTask(task);
                    // if the task group found equals the task group we started with skip it, else add it
                    if (taskGroup != null)
                    {
                        // Members of the start group, which follow one another inside the group,
                        // are skipped so the group is not its own successor. For a start task
                        // outside any group this variable is null, so every grouped successor is
                        // added.
                        if (!ReferenceEquals(taskGroupToFindGroupSuccessorsFor, taskGroup))
                        {
                            retval.Add(taskGroup.GetDataReference());
                        }
                    }
                    else
                    {
                        retval.Add(task.GetDataReference());
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// The same functionality as GetSuccessors() for SimulationTaskProxies but for task groups
        /// </summary>
        public static IEnumerable<DataReference> GetSimulationProcessesForTaskOrTaskGroup(IQueryContext context, DataReference taskOrTaskGroupReference)
        {
            // Like GetSimulationProcessesForTask but at group level; an end task or group with no
            // successors is returned as its own process.
            List<DataReference> successors = GetSuccessorsOfTaskOrTaskGroup(context, taskOrTaskGroupReference).ToList();
            if (!successors.Any())
            {
                return ListOperations.Create(taskOrTaskGroupReference);
            }
            List<DataReference> retval = new List<DataReference>();

            foreach (DataReference successor in successors)
            {
                retval.AddRange(GetSimulationProcessesForTaskOrTaskGroup(context, successor));
            }
            return retval;
        }

        /// <summary>
        /// This method goes through the downstream of a task to return all downstream task groups
        /// owning a task of the inputted task. Note for a task group the method returns all DOWNSTREAM
        /// task groups.
        /// </summary>
        public static IEnumerable<DataReference> GetAllDownstreamTasksOrTaskGroups(DataReference taskOrTaskGroup)
        {
            var retval = new List<DataReference>();
            // Uses the ambient CurrentContext, not a passed context. Every level is appended, so a
            // node reached by two paths appears more than once.
            var successors = GetSuccessorsOfTaskOrTaskGroup(CurrentContext.AsQueryContext, taskOrTaskGroup).ToList();
            if (successors.Any())
            {
                retval.AddRange(successors);
                foreach (var successor in successors)
                {
                    var resultOfRecursion = GetAllDownstreamTasksOrTaskGroups(successor);
                    retval.AddRange(resultOfRecursion);
                }
            }
            return retval;
        }

        public static IEnumerable<DataReference> GetAllDownstreamTasks(DataReference task)
        {
            var retval = new List<DataReference>();
            var successors = GetSuccessors(CurrentContext.AsQueryContext, task).ToList();
            if (successors.Any())
            {
                retval.AddRange(successors);
                foreach (var successor in successors)
                {
                    retval.AddRange(GetAllDownstreamTasks(successor));
                }
            }

            // Distinct removes repeats from nodes reachable along several paths; the recursion
            // still visits them again.
            return retval.Distinct();
        }

        /// <summary>
        /// Check the predecessors deep if task or task group is member of them.
        /// </summary>
        public static bool HasGivenTaskReferenceInRecursivePredecessors(DataReference taskOrTaskGroupToFind, DataReference taskOrTaskGroupToGetPredecessorsOf)
        {
            DataReferenceSet predecessorsOfTaskOrTaskGroup = GetPredecessorsOfTaskOrTaskGroup(taskOrTaskGroupToGetPredecessorsOf);
            if (predecessorsOfTaskOrTaskGroup.Contains(taskOrTaskGroupToFind))
            {
                return true;
            }

            Task task;
            // When the target is a grouped task, predecessors list its group, not the task, so the
            // search switches to the group reference and keeps it for the deeper calls.
            taskOrTaskGroupToFind.TryBind(out task);
            if (task != null)
            {
                TaskGroup taskGroup = TaskGroupQueryLogic.GetTaskGroupForTask(task);
                if (taskGroup != null)
                {
                    taskOrTaskGroupToFind = taskGroup.GetDataReference();
                }
                if (predecessorsOfTaskOrTaskGroup.Contains(taskOrTaskGroupToFind))
                {
                    return true;
                }
            }


            foreach (DataReference dataReference in predecessorsOfTaskOrTaskGroup)
            {
                // A depth-first search with no visited set; it returns on the first hit, but a
                // cycle would recurse without end.
                if (HasGivenTaskReferenceInRecursivePredecessors(taskOrTaskGroupToFind, dataReference))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
