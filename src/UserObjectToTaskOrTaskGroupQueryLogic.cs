/*
 * Maps a user object, given directly or as a data reference, to a data reference for the task
 * group that holds its containing task. It falls back to the task itself when that task has no
 * group, and returns null when no task is found.
 */
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Tasks.Groups;

namespace Melmedex.Study.Tasks.Logic.Queries
{
	public static class UserObjectToTaskOrTaskGroupQueryLogic
	{
		// If these queries are called when the selected target is not a UserObject, null will be returned.

		public static DataReference GetTaskOrTaskGroupThatContainsUserObject(DataReference userObjectReference)
		{
			if (userObjectReference.TryBind(out UserObject userObject))
			{
				return GetTaskOrTaskGroupThatContainsUserObject(userObject);
			}
			return null;
		}

		public static DataReference GetTaskOrTaskGroupThatContainsUserObject(UserObject userObject)
		{
			Task task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(userObject);

			if (task != null)
			{
				// The group lookup runs only after a containing task has been found.
				TaskGroup taskGroup = TaskGroupQueryLogic.GetTaskGroupForTask(task);

				if (taskGroup is null)
				{
					return task.GetDataReference();
				}

				return taskGroup.GetDataReference();
			}

			return null;
		}
	}
}
