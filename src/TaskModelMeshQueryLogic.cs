using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// The task model and mesh query logic.
    /// </summary>
    public static class TaskModelMeshQueryLogic
    {
        /// <summary>
        /// Queries the upstream parent task's output model from the given task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The output model DataReference or null if not found.</returns>
        public static DataReference GetInputModelForTask(Task task)
        {
            // Resolving the input goes through the task's registered metadata, so each task kind
            // decides for itself which upstream task and output count as its input model.
            return TaskRepository.GetTaskMetadata(task).GetInputModelMethod(task);
        }

        /// <summary>
        /// Queries the upstream parent task's output model from the given DataReference.
        /// </summary>
        /// <param name="dr">The dr of a task.</param>
        /// <returns>The output model DataReference or null if not found.</returns>
        public static DataReference GetInputModelForTask(DataReference dr)
        {
            Task task;

            // The task is bound under a read lock if one is needed, but the lookup after the block
            // runs without holding it.
            using (dr.Container.TakeReadLockIfNecessary())
            {
                task = dr.Bind<Task>();
            }

            // This overload adds only the binding step, so the Task overload above does the actual
            // resolution.
            return GetInputModelForTask(task);
        }

        /// <summary>
        /// Queries the upstream parent task's output mesh from the given task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The output mesh DataReference or null if not found.</returns>
        public static DataReference GetInputMeshForTask(Task task)
        {
            // Like the input model, the input mesh is resolved by the method registered in the
            // task's metadata, not by a shared rule here.
            return TaskRepository.GetTaskMetadata(task).GetInputMeshMethod(task);
        }

        /// <summary>
        /// Queries the upstream parent task's output mesh from the given task DataReference.
        /// </summary>
        /// <param name="dr">The dr of a task.</param>
        /// <returns>The output mesh DataReference or null if not found.</returns>
        public static DataReference GetInputMeshForTask(DataReference dr)
        {
            Task task;

            using (dr.Container.TakeReadLockIfNecessary())
            {
                task = dr.Bind<Task>();
            }

            return GetInputMeshForTask(task);
        }

        /// <summary>
        /// Queries the given task's output model.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The output model DataReference or null if not found.</returns>
        public static DataReference GetOutputModelForTask(Task task)
        {
            // Only the first output of type Model counts; if a task has several, any others are
            // ignored. With no matching output, this returns null rather than throwing.
            var outputModel = task.GetOutputObjectsForTaskMatchingGivenType(typeof(Model).Name).FirstOrDefault();

            return outputModel?.GetDataReference();
        }

        /// <summary>
        /// Queries the given task's output model from the given dr.
        /// </summary>
        /// <param name="dr">The dr of a task.</param>
        /// <returns>The output model DataReference or null if not found.</returns>
        public static DataReference GetOutputModelForTask(DataReference dr)
        {
            Task task;

            using (dr.Container.TakeReadLockIfNecessary())
            {
                task = dr.Bind<Task>();
            }

            return GetOutputModelForTask(task);
        }

        /// <summary>
        /// Queries the given task's output mesh.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>The output mesh DataReference or null if not found.</returns>
        public static DataReference GetOutputMeshForTask(Task task)
        {
            // Outputs are matched by the simple type name "Mesh", so a type from another namespace
            // with the same name would also match. Only the first match is returned.
            var outputMesh = task.GetOutputObjectsForTaskMatchingGivenType(typeof(Mesh).Name).FirstOrDefault();

            return outputMesh?.GetDataReference();
        }

        /// <summary>
        /// Queries the given task's output mesh from the given dr.
        /// </summary>
        /// <param name="dr">The dr of a task.</param>
        /// <returns>The output mesh DataReference or null if not found.</returns>
        public static DataReference GetOutputMeshForTask(DataReference dr)
        {
            Task task;

            using (dr.Container.TakeReadLockIfNecessary())
            {
                task = dr.Bind<Task>();
            }

            return GetOutputMeshForTask(task);
        }
    }
}
