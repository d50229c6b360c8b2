/*
 * Answers the task queries' questions about the project schematic: which components stand for a
 * data container, which components share a system with a given one, and which upstream components
 * are interrupted. Every method that looks at systems reads them afresh from GetAllSystemsQuery
 * through GetSystems, so the adapter keeps no state between calls. Components are handled as
 * DataReferences and bound to ComponentEntity only when their container, state or sources are
 * needed. The upstream walk follows master sources recursively into one shared list and applies
 * the Interrupted filter only after the whole walk is done.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ProjectSchematic;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.ProjectSchematic.UiModel;

namespace Melmedex.Study.Tasks.ProjectSchematicIntegration.Adapters
{
    /// <summary>
    /// Reads the project schematic for the task queries.
    /// </summary>
    public class ProjectSchematicQueryAdapter
    {
        /// <summary>
        /// The components that stand for the given data container.
        /// </summary>
        public IEnumerable<DataReference> GetComponentsForContainer(DataContainerReference container)
        {
            // A component listed in several systems would otherwise come out once per system;
            // Distinct relies on DataReference equality.
            return GetSystems().SelectMany(system => system.Components)
                .Where(component => GetContainerForComponent(component) == container).Distinct();
        }

        public DataContainerReference GetContainerForComponent(DataReference component)
        {
            // Bind throws if the reference no longer leads to a ComponentEntity.
            return component.Bind<ComponentEntity>().DataContainer;
        }

        /// <summary>
        /// The other components of the systems that hold the given component.
        /// </summary>
        public ReadOnlyCollection<DataReference> GetProviderCandidatesForComponentInSystem(DataReference component)
        {
            // The result is built from every system that holds the component, and repeats are not
            // removed. For component A in systems {A, B} and {A, B, C}, the result is [B, B, C].
            return GetSystems().Where(system => system.Components.Contains(component))
                .SelectMany(system => system.Components).Where(other => other != component).ToList().AsReadOnly();
        }

        /// <summary>
        /// The components upstream of the given one, through master sources and transitively, whose state is Interrupted.
        /// </summary>
        public IEnumerable<DataReference> GetInterruptedUpstreamComponents(DataReference component)
        {
            // The list is filled for the whole upstream graph before filtering. If C's master
            // source is B (UpToDate) and B's is A (Interrupted), the result is [A], even though
            // the walk reached A through B.
            var upstreamComponents = new List<DataReference>();
            AddUpstreamComponents(component, upstreamComponents);
            return upstreamComponents.Where(upstream => upstream.Bind<ComponentEntity>().State == State.Interrupted);
        }

        public ComponentState GetComponentDisplayState(DataReference component)
        {
            return new ComponentState(component.Bind<ComponentEntity>().DisplayState);
        }

        private static void AddUpstreamComponents(DataReference component, List<DataReference> upstreamComponents)
        {
            // Non-master sources are skipped, so their components and everything behind them stay
            // out of the result.
            foreach (var source in component.Bind<ComponentEntity>().Sources.AllMasterSources())
            {
                // The Contains check keeps each component once and stops the recursion on cycles.
                // If A's source is B and B's is A, starting at A adds B and then A, so A appears
                // in its own upstream list.
                if (!upstreamComponents.Contains(source.Component))
                {
                    upstreamComponents.Add(source.Component);
                    AddUpstreamComponents(source.Component, upstreamComponents);
                }
            }
        }

        private static IEnumerable<SystemEntity> GetSystems()
        {
            // Bind throws for a system reference that no longer binds to a SystemEntity.
            return GetAllSystemsQuery.InvokeAndWait().Select(system => system.Bind<SystemEntity>());
        }
    }
}
