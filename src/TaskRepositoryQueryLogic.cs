using Melmedex.Core.Locale;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    /// <summary>
    /// Holder class exposing queries of the <see cref="TaskRepository"/> instance.
    /// </summary>
    public static class TaskRepositoryQueryLogic
    {
        /// <summary>
        /// Provides a long display name, which is appropriate for
        /// end-user display purposes, for the choices displayed in the
        /// Task Selector dialog.  It is displayed next to the icon in a
        /// grid to allow selecting the desired Task Type.
        /// </summary>
        /// <param name="taskMetadataIdentifier">Task metadata identifier.</param>
        /// <returns>
        /// Display name for the given task metadata identifier.
        /// </returns>
        public static string GetLongDisplayNameForTaskMetadataIdentifier(string taskMetadataIdentifier)
		{
            // Matching is exact string equality on the identifier, and if several entries share it
            // the first one in repository order wins.
            TaskMetadata item = TaskRepository.Instance.FirstOrDefault(x => x.TaskMetadataIdentifier == taskMetadataIdentifier);

            // An unknown identifier raises a user-readable failure instead of returning null, so
            // callers never get a null name.
            if (item is null) throw new UserReadableFailureException(Message.Format("There is no task which matches the identifier {0}.", taskMetadataIdentifier));

			return item.LongDisplayName;
        }

        /// <summary>
        /// Returns one entry per repository item in repository order, so duplicate anchor type
        /// names are kept.
        /// </summary>
        public static List<string> GetAllAnchorObjectTypeNames()
		{
            return TaskRepository.Instance.Items.Select(metadata => metadata.AnchorObjectType).ToList();
		}

	}
}
