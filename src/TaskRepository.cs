using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel;

namespace Melmedex.Study.Tasks
{
    /// <summary>
    /// The registered task kinds.
    /// </summary>
    public class TaskRepository : IEnumerable<TaskMetadata>
    {
        private readonly List<TaskMetadata> _items = new List<TaskMetadata>();

        public static TaskRepository Instance { get; } = new TaskRepository();

        public IEnumerable<TaskMetadata> Items
        {
            get { return _items; }
        }

        public void Register(TaskMetadata taskMetadata)
        {
            _items.Add(taskMetadata);
        }

        /// <summary>
        /// The metadata whose identifier is the task's type; null when that kind is not registered.
        /// </summary>
        public static TaskMetadata GetTaskMetadata(Task task)
        {
            return Instance.FirstOrDefault(metadata => metadata.TaskMetadataIdentifier == task.TaskType);
        }

        public IEnumerator<TaskMetadata> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Describes one task kind. The input model and mesh methods are given by whoever registers the kind.
    /// </summary>
    public class TaskMetadata
    {
        public string TaskMetadataIdentifier { get; set; }

        public string LongDisplayName { get; set; }

        public string AnchorObjectType { get; set; }

        public Func<Task, DataReference> GetInputModelMethod { get; set; }

        public Func<Task, DataReference> GetInputMeshMethod { get; set; }
    }
}
