using System;
using System.Collections.Generic;
using System.Linq;

using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.Project;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public partial class GetIExecutionScopeQueryLogic
    {
        /// <summary>
        /// Gets the input model.
        /// </summary>
        /// <param name="userObject">The user object.</param>
        /// <returns></returns>
        public static Model GetInputModel(UserObject userObject)
        {
            // A user object that belongs to no task has no input scope, so null is returned rather
            // than searching.
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            // Walks predecessor tasks and returns the first Model found; later branches are not
            // searched once one is found.
            return task != null
                       ? RecurseThroughTasksToGetObjectStoppingOnFirstOne<Model>(task)
                       : null;
        }

        /// <summary>
        /// Gets the input mesh.
        /// </summary>
        /// <param name="userObject">The user object.</param>
        /// <returns></returns>
        public static Mesh GetInputMesh(UserObject userObject)
        {
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            // Same lookup as for the model, but stops on the first Mesh found.
            return task != null
                       ? RecurseThroughTasksToGetObjectStoppingOnFirstOne<Mesh>(task)
                       : null;
        }

        /// <summary>
        /// Gets all objects of the given type from the scope under the given user object, 
        /// respecting connection priority.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <param name="userObject">The user object.</param>
        public static IEnumerable<UserObject> GetObjects(Type type, UserObject userObject, bool ignoreConnectionPriority = false)
        {
            // Only the short type name is passed on, so types with the same name in different
            // namespaces match alike.
            return GetObjects(type.Name, userObject, ignoreConnectionPriority);
        }

        /// <summary>
        /// Gets all objects of the given type from the scope under the given user object,
        /// respecting connection priority.
        /// </summary>
        /// <param name="typeString">The object type as string.</param>
        /// <param name="userObject">The user object.</param>
        public static IEnumerable<UserObject> GetObjects(string typeString, UserObject userObject, bool ignoreConnectionPriority = false)
        {
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            // An object outside any task yields an empty sequence, never null, so callers can
            // enumerate without a check.
            return task != null
                ? RecurseThroughTasksToGetObjects(typeString, task, ignoreConnectionPriority: ignoreConnectionPriority)
                : Enumerable.Empty<UserObject>();
        }

        /// <summary>
        /// Gets all objects of the given type from the scope under the given user object,
        /// considered only as owned by predecessor tasks (not object anchored in them).
        /// Ignore connection priority if requested.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <param name="userObject">The user object.</param>
        public static IEnumerable<UserObject> GetObjectsAssociatedWithPredecessorTasks(Type type, UserObject userObject, bool ignoreConnectionPriority = false)
        {
            return GetObjectsAssociatedWithPredecessorTasks(type.Name, userObject, ignoreConnectionPriority);
        }

        /// <summary>
        /// Gets all objects of the given type from the scope under the given user object,
        /// considered only as owned by predecessor tasks (not object anchored in them).
        /// </summary>
        /// <param name="typeString">The object type as string.</param>
        /// <param name="userObject">The user object.</param>
        public static IEnumerable<UserObject> GetObjectsAssociatedWithPredecessorTasks(string typeString, UserObject userObject, bool ignoreConnectionPriority = false)
        {
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            // getAllObjects switches the per-task lookup from output objects to all objects tied
            // to each predecessor's anchor.
            return task != null
                ? RecurseThroughTasksToGetObjects(typeString, task, getAllObjects: true, ignoreConnectionPriority: ignoreConnectionPriority)
                : Enumerable.Empty<UserObject>();
        }

        /// <summary>
        /// Gets the anchor object of the first predecessor task in the chain that matches the given task type.
        /// </summary>
        /// <param name="taskType">The type of the task.</param>
        /// <param name="userObject">The user object.</param>
        /// <returns></returns>
        public static UserObject GetAnchorObjectOfFirstPredecessorTaskMatchingTaskType(string taskType, UserObject userObject)
        {
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            return task != null
                       ? FindAnchorOfFirstTaskOfSpecifiedType(taskType, task)
                       : null;
        }

        /// <summary>
        /// Gets the anchor object of the immediate predecessor task that matches the given task type.
        /// </summary>
        /// <param name="taskType">Type of the task.</param>
        /// <param name="userObject">The user object.</param>
        /// <returns></returns>
        public static UserObject GetImmediatePredecessorTaskMatchingTaskType(string taskType, UserObject userObject)
        {
            var task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

            // With recurse off, only the task itself and its direct predecessor groups are
            // checked, not deeper ancestors.
            return task != null
                       ? FindAnchorOfFirstTaskOfSpecifiedType(taskType, task, false)
                       : null;
        }

        /// <summary>
        /// Finds the anchor of first task of specified type.
        /// </summary>
        /// <param name="taskType">Type of the task.</param>
        /// <param name="task">The task.</param>
        /// <param name="recurse">if set to <c>true</c> [recurse].</param>
        /// <returns></returns>
        private static UserObject FindAnchorOfFirstTaskOfSpecifiedType(string taskType, Task task, bool recurse = true)
        {
            // The starting task is checked first, so a task of the requested type returns its own
            // anchor, not a predecessor's.
            if (task.TaskType.Equals(taskType))
            {
                // anchor
                var anchorReference = task.Anchor;
                // The read lock is held only while the reference is bound; the bound object is
                // used after the lock is released.
                using (ContainerLockHelper.TakeReadLockIfNecessary(anchorReference.Container))
                {
                    return anchorReference.Bind<UserObject>();
                }
            }

            // nothing to return
            if (!task.PredecessorGroups.Any())
            {
                return null;
            }

            // Groups are searched in order, and each group's direct members are checked before
            // descending into it, so a nearer match wins over a deeper one.
            foreach (var predecessorGroup in task.PredecessorGroupsAsTasks)
            {
                foreach (var anchor in predecessorGroup.Where(t => t.TaskType.Equals(taskType))
                    .Select(t => t.Anchor))
                {
                    using (ContainerLockHelper.TakeReadLockIfNecessary(anchor.Container))
                    {
                        // Returns on the first matching anchor; any further matches in the group
                        // are ignored.
                        return anchor.Bind<UserObject>();
                    }
                }

                if (recurse)
                {
                    foreach (var predecessorTask in predecessorGroup)
                    {
                        // The recursive call uses the default recurse of true, but it is reached
                        // only when recurse is already true.
                        var result = FindAnchorOfFirstTaskOfSpecifiedType(taskType, predecessorTask);

                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recurses through tasks to get the objects of the type specified from users of the given task.
        /// </summary>
        /// <param name="typeString">The object type as string.</param>
        /// <param name="task">The task.</param>
        /// <param name="getAllObjects">
        /// Boolean value indicating whether to get all objects including the task's anchor object.
        /// </param>
        /// <param name="ignoreConnectionPriority">If <c>true</c>, does not stop on first found tasks, even if Connection Priority has a value.</param>
        /// <returns></returns>
        private static IEnumerable<UserObject> RecurseThroughTasksToGetObjects(string typeString, Task task, bool getAllObjects = false, bool ignoreConnectionPriority = false)
        {
            var objectsToReturn = new List<UserObject>();

            RecurseThroughTasksToGetObjects(objectsToReturn, typeString, task, getAllObjects, ignoreConnectionPriority);

            // Global objects are appended after the task-chain results, so they are always
            // included, even when the chain found nothing or stopped early.
            objectsToReturn.AddRange(GlobalObjectsHelper.GetObjects(typeString));

            return objectsToReturn;
        }

        /// <summary>
        /// Appends objects of given type matching itemType to the objectsFound collection recursively from the given task and its predecessors.
        /// Stops search on a tree branch if results are found for a predecessor task, unless connection priority is ignored.
        /// </summary>
        /// <param name="objectsFound">Out. User objects of matching type and type hierarchy, found in metadata.</param>
        /// <param name="typeStringOfObjectToFind">Type of the UserObject to find.</param>
        /// <param name="successorTask">Uppermost task.</param>
        /// <param name="getAllObjects">If true also retrieve all objects of given type.</param>
        /// <param name="ignoreConnectionPriority">If <c>true</c>, does not stop on first found tasks, even if Connection Priority has a value.</param>
        private static void RecurseThroughTasksToGetObjects(List<UserObject> objectsFound,
                                                            string typeStringOfObjectToFind,
                                                            Task successorTask,
                                                            bool getAllObjects = false, bool ignoreConnectionPriority = false)
        {
            foreach (var predecessorGroup in successorTask.PredecessorGroupsAsTasks)
            {
                foreach (var predecessor in predecessorGroup)
                {
                    // ToList evaluates the query once, so the Any check and the AddRange below do
                    // not run it twice.
                    var objectsFromPredecesorTask = (!getAllObjects
                                                          ? TaskQueryLogic.GetOutputObjectsForTaskMatchingGivenType(predecessor,
                                                                                                                    typeStringOfObjectToFind)
                                                          : TaskQueryLogic.GetAllObjectsAssociatedWithAnchorMatchingType(predecessor,
                                                                                                                         typeStringOfObjectToFind)).ToList();

                    if (objectsFromPredecesorTask.Any())
                    {
                        objectsFound.AddRange(objectsFromPredecesorTask);
                    }

                    // Recursion goes depth first into a predecessor that gave no results itself, or
                    // into every predecessor when connection priority is ignored.
                    if (ignoreConnectionPriority || !objectsFromPredecesorTask.Any())
                    {
                        RecurseThroughTasksToGetObjects(objectsFound,
                                                        typeStringOfObjectToFind,
                                                        predecessor,
                                                        getAllObjects, ignoreConnectionPriority);
                    }
                }
 
                // Connection priority works per group: once any objects have been found (including
                // from earlier groups or deeper levels), later predecessor groups are skipped.
                // Example: if group 1 yields a mesh, group 2 is never visited.
                if (!ignoreConnectionPriority && objectsFound.Any())
                {
                    return;
                }
            }
        }
    }
}
