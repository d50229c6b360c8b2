/*
 * Keeps an ordered list of tasks inside a data object. Reading the group through GetTasks or
 * foreach works on a copy, so the group can be changed during a loop. Add and IEnumerable together
 * allow collection-initializer syntax.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel.DataObjects;

namespace Melmedex.Study.Tasks.Groups
{
    /// <summary>
    /// A group of tasks, held in the simulation data container.
    /// </summary>
    public class TaskGroup : DataObject, IEnumerable<Task>
    {
        private readonly List<Task> _tasks = new List<Task>();

        public bool HasTask(Task task)
        {
            return _tasks.Contains(task);
        }

        public IEnumerable<Task> GetTasks()
        {
            return _tasks.ToList();
        }

        public void Add(Task task)
        {
            // Duplicates are not checked, so a task added twice stays in the group after one
            // Remove.
            _tasks.Add(task);
        }

        public void Remove(Task task)
        {
            _tasks.Remove(task);
        }

        public IEnumerator<Task> GetEnumerator()
        {
            return GetTasks().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
