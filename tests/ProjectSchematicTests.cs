/*
 * Tests the project-schematic queries that link study tasks to schematic components. These cover
 * component state derived from objects under a task's anchor, upstream modification checks along
 * predecessor chains, lookups from task to component and back, components outside the study fed by
 * study tasks, and interrupted tasks upstream. The helpers add systems and components to the
 * schematic container held by GetAllSystemsQuery. Each component stands for one task's container,
 * and the asserts find tasks through that container. Master sources are the links the downstream
 * and upstream queries follow between components.
 */
using System.Collections.Generic;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.ProjectSchematic;
using Melmedex.ProjectSchematic.Data;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.State;
using Xunit;
using static Melmedex.Study.Tasks.Logic.Queries.Tests.Study;

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    public class ProjectSchematicTests
    {
        private readonly Study _study = new Study();

        /// <summary>
        /// The container is static, so every system and component a test adds is visible to the
        /// queries under test.
        /// </summary>
        private static SystemEntity AddSystem(string name) => GetAllSystemsQuery.SchematicContainer.Add(new SystemEntity(name));

        /// <summary>A component of the system standing for the task's container, or for an external one.</summary>
        private static ComponentEntity AddComponent(SystemEntity system, Task task, params ComponentEntity[] masterSources)
        {
            // With a null task the component points at a new "ExternalData" container, so no study
            // task maps to it.
            var container = task?.Container ?? new DataObjectContainer("ExternalData");
            var component = GetAllSystemsQuery.SchematicContainer.Add(new ComponentEntity(container.ContainerReference));
            system.Components.Add(Ref(component));
            // Sources are added without the isMaster argument, unlike the one added with isMaster:
            // false at the end of DownstreamExternalComponents; that test expects only these to
            // count as downstream links.
            foreach (var source in masterSources)
                component.Sources.Add(Ref(source));
            return component;
        }

        [Fact]
        public void ComponentStateAndUpstreamModifications()
        {
            var (geometry, meshing, structural) = _study.AddChain();

            Assert.Equal(State.UpToDate, TaskProjectSchematicQueryLogic.GetComponentStateForTask(structural.Container).State);
            Assert.False(TaskProjectSchematicQueryLogic.AnyUpstreamComponentRequiresModifications(structural));
            // The anchor is the only object in the geometry container that carries this state, so
            // this one change moves geometry from UpToDate to RequiresUpdate.
            Anchor(geometry).GetState().ValidationState = ValidationState.Obsolete;
            Assert.Equal(State.RequiresUpdate, TaskProjectSchematicQueryLogic.GetComponentStateForTask(geometry.Container.ContainerReference).State);
            // Structural reaches the obsolete geometry through meshing, two predecessor steps
            // away.
            Assert.True(TaskProjectSchematicQueryLogic.AnyUpstreamComponentRequiresModifications(structural));
            // Geometry has no predecessors, and its own obsolete state does not count as an
            // upstream modification.
            Assert.False(TaskProjectSchematicQueryLogic.AnyUpstreamComponentRequiresModifications(geometry));
        }

        [Fact]
        public void ComponentStateMapsTaskStates()
        {
            var structural = _study.AddTask("Structural");
            // The mesh sits under the structural anchor with Kind "SimulationSetting", and its
            // generated data and validation state drive the component state in the asserts below.
            var mesh = Anchor(structural).AddChild(new Mesh { Kind = "SimulationSetting" });

            mesh.GeneratedDataInfo.GeneratedDataState = GeneratedDataState.Interrupted;
            Assert.Equal(State.Interrupted, TaskProjectSchematicQueryLogic.GetComponentStateForTask(structural.Container).State);
            mesh.GeneratedDataInfo.GeneratedDataState = GeneratedDataState.Obsolete;
            Assert.Equal(State.RequiresUpdate, TaskProjectSchematicQueryLogic.GetComponentStateForTask(structural.Container).State);
            mesh.GetState().ValidationState = ValidationState.Invalid;
            // The generated data is still Obsolete here, so an Invalid validation state takes
            // precedence over it and gives Unfulfilled rather than RequiresUpdate.
            Assert.Equal(State.Unfulfilled, TaskProjectSchematicQueryLogic.GetComponentStateForTask(structural.Container).State);
        }

        [Fact]
        public void ComponentOfTaskAndTaskOfComponent()
        {
            var geometry = _study.AddTask("Geometry");
            var system = AddSystem("Study");
            var geometryComponent = AddComponent(system, geometry);
            var otherComponent = AddComponent(system, _study.AddTask("Meshing", geometry));

            Assert.Equal(Ref(geometryComponent), TaskProjectSchematicQueryLogic.GetComponentReferenceForTask(geometry));
            Assert.Equal(Ref(geometryComponent), TaskProjectSchematicQueryLogic.GetComponentReferenceForTaskReference(Ref(geometry)));
            Assert.Equal(Ref(geometry), TaskProjectSchematicQueryLogic.GetTaskReferenceForComponentReference(Ref(geometryComponent)));
            // The candidates are the other components in the same system, which excludes the
            // geometry component itself.
            Assert.Equal(Refs(otherComponent), new TaskProjectSchematicQueryLogic().GetProviderCandidatesForComponentInSystem(Ref(geometryComponent)));
        }

        [Fact]
        public void DownstreamExternalComponents()
        {
            var geometry = _study.AddTask("Geometry");
            var meshing = _study.AddTask("Meshing", geometry);
            var study = AddSystem("Study");
            var geometryComponent = AddComponent(study, geometry);
            var meshingComponent = AddComponent(study, meshing, geometryComponent);
            var fluid = AddSystem("Fluid Flow");
            var flow = AddComponent(fluid, null, geometryComponent);
            // This component is fed by meshing only through a non-master source, so it adds no
            // entry to the result.
            AddComponent(fluid, null).Sources.Add(Ref(meshingComponent), isMaster: false);

            var downstream = TaskProjectSchematicQueryLogic.GetDownstreamExternalComponents(Refs(geometry, meshing));

            // Meshing is queried but is not a key, because no component outside the study takes it
            // as a master source.
            Assert.Equal(new[] { Ref(geometry) }, downstream.Keys);
            // The flow component counts because it lies in another system and has geometry as a
            // master source, while meshingComponent also has that source but stands for a study
            // task.
            Assert.Equal(new List<DataReference> { Ref(flow) }, downstream[Ref(geometry)]);
        }

        [Fact]
        public void UpstreamInterruptedTasks()
        {
            var (geometry, meshing, structural) = _study.AddChain();
            var system = AddSystem("Study");
            var geometryComponent = AddComponent(system, geometry);
            var meshingComponent = AddComponent(system, meshing, geometryComponent);
            var external = AddComponent(AddSystem("External"), null);
            AddComponent(system, structural, meshingComponent, external);
            // Geometry is interrupted in both State and DisplayState, meshing only in State, and
            // the external component in both but without a task.
            geometryComponent.State = geometryComponent.DisplayState = State.Interrupted;
            meshingComponent.State = State.Interrupted;
            external.State = external.DisplayState = State.Interrupted;

            var logic = new TaskProjectSchematicQueryLogic();
            // With the display state in use only geometry qualifies, and the external component is
            // never listed because it maps to no task.
            Assert.Equal(Refs(geometry), logic.GetUpstreamInterruptedTasks(Ref(structural)));
            // When only State is checked, meshing also qualifies; the nearer predecessor comes
            // first, then geometry.
            Assert.Equal(Refs(meshing, geometry), logic.GetUpstreamInterruptedTasks(Ref(structural), displayStateMatters: false));
        }
    }
}
