using System.Linq;
using Melmedex.Study.Core.Objects;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public partial class GetIExecutionScopeQueryLogic
    {
        /// <summary>
        /// Depth first through the predecessor groups: the first output object of type T of a
        /// predecessor, else of that predecessor's own predecessors; null if there is none.
        /// </summary>
        private static T RecurseThroughTasksToGetObjectStoppingOnFirstOne<T>(Task task) where T : UserObject
        {
            foreach (var predecessor in task.PredecessorGroupsAsTasks.SelectMany(predecessorGroup => predecessorGroup))
            {
                var found = TaskQueryLogic.GetOutputObjectsForTask(predecessor).OfType<T>().FirstOrDefault()
                            ?? RecurseThroughTasksToGetObjectStoppingOnFirstOne<T>(predecessor);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
