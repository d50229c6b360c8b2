/*
 * Finds the task that owns a user object by walking up its parent chain and checking each object's
 * data reference against the task cache. The anchor lookup and the reference overload both reuse
 * that walk.
 */
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.SolverManager;

namespace Melmedex.Study.Tasks.Logic.Queries
{
	public static class UserObjectToTaskQueryLogic
	{
		public static Task GetTaskThatContainsUserObject(UserObject item)
		{
			UserObject containingObject = item;
			while (containingObject != null)
			{
				DataReference dataReference = null;
				bool worked = containingObject.TryGetDataReference(ref dataReference);

				// An object with no data reference ends the search at once, even if an ancestor
				// could still match.
				if (!worked)
					return null;

				if (TaskCacheClient.Instance.TryGetTask(dataReference, out Task task))
				{
					return task;
				}

				// The object itself is checked before its parents, so the nearest containing task
				// wins.
				containingObject = containingObject.GetParentForCurrentPath();
			}

			return null;
		}

		public static UserObject GetTaskAnchorObjectThatContainsUserObject(UserObject item)
		{
			UserObject taskAnchorObject = null;

			Task task = GetTaskThatContainsUserObject(item);

			if (task != null)
			{
				taskAnchorObject = task.Anchor.Bind<UserObject>();
			}

			return taskAnchorObject;
		}

		/// <summary>
		/// Gets the Task which contains the given <see cref="DataReference"/>.
		/// </summary>
		/// <param name="item">Reference to the user object.</param>
		/// <returns>
		/// Null if no Task contains the given <see cref="DataReference"/>.
		/// </returns>
		public static Task GetTaskThatContainsUserObject(DataReference item)
		{
			UserObject o;

			// Only the bind runs under the read lock; the parent walk runs after the lock is
			// released.
			using (ContainerLockHelper.TakeReadLockIfNecessary(item.Container))
			{
				o = item.Bind<UserObject>();
			}

			return GetTaskThatContainsUserObject(o);
		}

	}
}
