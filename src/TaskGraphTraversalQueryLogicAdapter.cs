/*
 * Wraps the static root-to-leaves traversal in a virtual instance method, so callers can hold an
 * instance that a subclass may override; arguments pass through unchanged.
 */
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public class TaskGraphTraversalQueryLogicAdapter
    {
        public virtual IEnumerable<Task> GetMatchingTasksByTraversingGraphFromRootToLeavesStartingWithGivenTasks(IQueryContext context, ITaskVisitor taskVisitor, IEnumerable<DataReference> startingTaskReferences)
        {
            return TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphFromRootToLeavesStartingWithGivenTasks(context, taskVisitor, startingTaskReferences);
        }
    }
}
