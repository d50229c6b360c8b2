/*
 * Links tasks to their containers and their states to schematic component states. A task container
 * is recognised only by its type string, and the task in it is the first Task object the container
 * returns. The mapper turns a pair of validation and generated-data states into one component
 * state, checking the cases in a fixed order.
 */
using System.Linq;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ProjectSchematic;
using Melmedex.ProjectSchematic.UiModel;
using Melmedex.Study.Core.State;

namespace Melmedex.Study.Tasks.ProjectSchematicIntegration
{
    /// <summary>
    /// Finds the task held in a task container.
    /// </summary>
    public static class TaskContainerHelper
    {
        public const string TaskContainerType = "SimulationTask";

        public static Task GetTaskForContainer(DataObjectContainer container)
        {
            // Gives null when the container holds no Task; with several tasks, the first one found
            // wins.
            return container.GetDataObjectsByType<Task>().FirstOrDefault();
        }

        public static Task GetTaskForContainer(DataContainerReference containerReference)
        {
            return GetTaskForContainer(containerReference.Container);
        }

        public static bool IsTaskContainerType(string containerType)
        {
            return containerType == TaskContainerType;
        }
    }

    /// <summary>
    /// Maps a task's validation and generated-data states to the state of its component.
    /// </summary>
    public static class TaskStateToComponentStateMapper
    {
        public static ComponentState MapState(ValidationState validationState, GeneratedDataState generatedDataState)
        {
            // The cases are checked in order, and the first match wins. Invalid with Interrupted
            // gives Unfulfilled, Obsolete with Interrupted gives Interrupted, and UpToDate with
            // Obsolete falls through to RequiresUpdate.
            if (validationState == ValidationState.UpToDate && generatedDataState == GeneratedDataState.UpToDate)
            {
                return new ComponentState(State.UpToDate);
            }
            if (validationState == ValidationState.Invalid)
            {
                return new ComponentState(State.Unfulfilled);
            }
            if (generatedDataState == GeneratedDataState.Interrupted)
            {
                return new ComponentState(State.Interrupted);
            }
            return new ComponentState(State.RequiresUpdate);
        }
    }
}
