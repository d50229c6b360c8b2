using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Utilities;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public static class TaskGraphTraversalQueryLogic
    {
        // traverse the graph starting at every leaf task in the project and going through the tasks in the
        // predecessor direction, adding every task accepted by ITaskVisitor.IsMatch() to the collection;
        // ITaskVisitor.StopTraversal() decides whether traversal continues past a task.
        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfLeafTasks(IQueryContext context, ITaskVisitor taskVisitor)
        {
            // Leaf tasks are used as roots; they are not tested themselves, only their
            // predecessors.
            IEnumerable<DataReference> leafTaskReferences = ProjectQueryLogic.GetAllLeafTasksInProject(context);
            return GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTasks(context, taskVisitor, leafTaskReferences);
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(IQueryContext context, ITaskVisitor taskVisitor, Task startingTask)
        {
            return GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTasks(context, taskVisitor, ListOperations.Create(startingTask));
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<Task> startingTasks)
        {
            // One visited set is shared by all starting tasks, so a task reachable from several
            // starts is matched and expanded only once.
            HashSet<Task> visitedTasks = new HashSet<Task>();
            HashSet<Task> matchingTasks = new HashSet<Task>();

            foreach (Task startingTask in startingTasks)
            {
                RecursivelyAddMatchingPredecessors(context, taskVisitor, startingTask, visitedTasks, matchingTasks);
            }

            return matchingTasks;
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(IQueryContext context, ITaskVisitor taskVisitor, DataReference startingTaskReference)
        {
            return GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTasks(context, taskVisitor, ListOperations.Create(startingTaskReference));
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<DataReference> startingTaskReferences)
        {
            HashSet<Task> visitedTasks = new HashSet<Task>();
            HashSet<Task> matchingTasks = new HashSet<Task>();

            foreach (DataReference startingTaskReference in startingTaskReferences)
            {
                // Bind is used with no check, so a reference that is not a task makes the whole
                // query fail.
                Task startingTask = context.Project.Bind<Task>(startingTaskReference);
                RecursivelyAddMatchingPredecessors(context, taskVisitor, startingTask, visitedTasks, matchingTasks);
            }

            return matchingTasks;
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithLeafTasks(IQueryContext context, ITaskVisitor taskVisitor)
        {
            IEnumerable<DataReference> leafTaskReferences = ProjectQueryLogic.GetAllLeafTasksInProject(context);
            return GetMatchingTasksByTraversingGraphStartingWithGivenTasks(context, taskVisitor, leafTaskReferences);
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithGivenTask(IQueryContext context, ITaskVisitor taskVisitor, Task startingTask)
        {
            return GetMatchingTasksByTraversingGraphStartingWithGivenTasks(context, taskVisitor, ListOperations.Create(startingTask));
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<Task> startingTasks)
        {
            HashSet<Task> visitedTasks = new HashSet<Task>();
            HashSet<Task> matchingTasks = new HashSet<Task>();

            foreach (Task startingTask in startingTasks)
            {
                // Unlike the predecessor-only variants, the starting task itself is tested against
                // the visitor.
                AddTaskIfItMatchesVisitorMethodOtherwiseIteratePredecessors(context, taskVisitor, startingTask, visitedTasks, matchingTasks);
            }

            return matchingTasks;
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithGivenTask(IQueryContext context, ITaskVisitor taskVisitor, DataReference startingTaskReference)
        {
            return GetMatchingTasksByTraversingGraphStartingWithGivenTasks(context, taskVisitor, ListOperations.Create(startingTaskReference));
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphStartingWithGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<DataReference> startingTaskReferences)
        {
            HashSet<Task> visitedTasks = new HashSet<Task>();
            HashSet<Task> matchingTasks = new HashSet<Task>();

            foreach (DataReference startingTaskReference in startingTaskReferences)
            {
                Task startingTask = context.Project.Bind<Task>(startingTaskReference);
                AddTaskIfItMatchesVisitorMethodOtherwiseIteratePredecessors(context, taskVisitor, startingTask, visitedTasks, matchingTasks);
            }

            return matchingTasks;
        }

        public static IEnumerable<Task> GetMatchingTasksByTraversingGraphFromRootToLeavesStartingWithGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<DataReference> startingTaskReferences)
        {
            HashSet<Task> visitedTasks = new HashSet<Task>();
            HashSet<Task> matchingTasks = new HashSet<Task>();

            foreach (DataReference startingTaskReference in startingTaskReferences)
            {
                Task startingTask = context.Project.Bind<Task>(startingTaskReference);
                // The walk runs toward successors, and each step scans the whole project through
                // GetSuccessors.
                AddTaskIfItMatchesVisitorMethodOtherwiseIterateSuccessors(context, taskVisitor, startingTask, visitedTasks, matchingTasks);
            }

            return matchingTasks;
        }

        //
        // Private Methods
        //

        private static void RecursivelyAddMatchingPredecessors(IQueryContext context, ITaskVisitor taskVisitor, Task startingTask, HashSet<Task> visitedTasks, HashSet<Task> matchingTasks)
        {
            foreach (DataReference predecessorReference in startingTask.Predecessors)
            {
                Task predecessor = context.Project.Bind<Task>(predecessorReference);
                // now recursively try to add the predecessor to the matched tasks, if it is in the visited tasks it
                // won't be added, return.
                AddTaskIfItMatchesVisitorMethodOtherwiseIteratePredecessors(context, taskVisitor, predecessor, visitedTasks, matchingTasks);
            }
        }

        /// <summary>
        /// A task is marked visited before it is tested, so cycles end and every task is given to
        /// IsMatch at most once.
        /// </summary>
        private static void AddTaskIfItMatchesVisitorMethodOtherwiseIteratePredecessors(IQueryContext context, ITaskVisitor taskVisitor, Task task, HashSet<Task> visitedTasks, HashSet<Task> matchingTasks)
        {
            // if this task has already been visited, return
            if (visitedTasks.Contains(task))
            {
                return;
            }

            // ok, we haven't visted this task
            visitedTasks.Add(task);

            // check if this task matches the task criteria and add it to the matching collection if it does
            bool taskIsMatch = taskVisitor.IsMatch(task);
            if (taskIsMatch)
            {
                matchingTasks.Add(task);
            }

            // and check if we should continue on
            bool stopTraversalFlag = taskVisitor.StopTraversal(taskIsMatch);
            if (stopTraversalFlag)
            {
                // ok, return
                return;
            }

            // ok, we will need to continue to iterate this task's predecessors looking for tasks that match
            // this task's pattern.
            RecursivelyAddMatchingPredecessors(context, taskVisitor, task, visitedTasks, matchingTasks);
        }

        private static void AddTaskIfItMatchesVisitorMethodOtherwiseIterateSuccessors(IQueryContext context, ITaskVisitor taskVisitor, Task task, HashSet<Task> visitedTasks, HashSet<Task> matchingTasks)
        {
            // if this task has already been visited, return
            if (visitedTasks.Contains(task))
            {
                return;
            }

            // ok, we haven't visted this task
            visitedTasks.Add(task);

            // check if this task matches the task criteria and add it to the matching collection if it does
            bool taskIsMatch = taskVisitor.IsMatch(task);
            if (taskIsMatch)
            {
                matchingTasks.Add(task);
            }

            // and check if we should continue on
            bool stopTraversalFlag = taskVisitor.StopTraversal(taskIsMatch);
            if (stopTraversalFlag)
            {
                // ok, return
                return;
            }

            // ok, we will need to continue to iterate this task's successors looking for tasks that match
            // this task's pattern.
            RecursivelyAddMatchingSuccessors(context, taskVisitor, task, visitedTasks, matchingTasks);
        }

        private static void RecursivelyAddMatchingSuccessors(IQueryContext context, ITaskVisitor taskVisitor, Task startingTask, HashSet<Task> visitedTasks, HashSet<Task> matchingTasks)
        {
            var successorsOfTask = TaskGraphManagementQueryLogic.GetSuccessors(context, startingTask.GetDataReference());
            foreach (DataReference successorReference in successorsOfTask)
            {
                Task successorTask = context.Project.Bind<Task>(successorReference);
                // now recursively try to add the successor to the matched tasks, if it is in the visited tasks it
                // won't be added, return.
                AddTaskIfItMatchesVisitorMethodOtherwiseIterateSuccessors(context, taskVisitor, successorTask, visitedTasks, matchingTasks);
            }
        }
        
    }
}
