/*
 * Runs the task-content queries against a small study built separately for each test. Each fact
 * adds tasks through the Study helper, links them by predecessors, and hangs objects under each
 * task's anchor or output container. It then asserts what the query classes return. The static
 * helpers Anchor, Output, Child, Ref and Refs come from the statically imported Study class. The
 * early facts look upstream from an object. The middle facts sort anchor children by Kind,
 * suppression and state. The later facts cover duplication rules, argument checks, topology
 * protection, task metadata and journal names.
 */
using System;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Interfaces;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.Contracts.DynamicCommands;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.State;
using Xunit;
using static Melmedex.Study.Tasks.Logic.Queries.Tests.Study;

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    public class TaskContentTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for every fact, so each test gets its own
        /// Study in this field.
        /// </summary>
        private readonly Study _study = new Study();

        [Fact]
        public void ExecutionScope()
        {
            // Builds the chain Geometry → Meshing → Structural and asks about a Force child of the
            // Structural anchor. The model comes from Geometry and the mesh from Meshing. The
            // Geometry anchor is found by type even though it is two steps upstream.
            // "MeshingAnchor" is the anchor type name that the TaskKinds test lists for Meshing
            // tasks.
            var geometry = _study.AddTask("Geometry");
            var model = Output(geometry).Add(new Model());
            var meshing = _study.AddTask("Meshing", geometry);
            var mesh = Output(meshing).Add(new Mesh());
            var load = Child(Anchor(_study.AddTask("Structural", meshing)), "Force");

            Assert.Same(model, GetIExecutionScopeQueryLogic.GetInputModel(load));
            Assert.Same(mesh, GetIExecutionScopeQueryLogic.GetInputMesh(load));
            Assert.Equal(new[] { mesh }, GetIExecutionScopeQueryLogic.GetObjects(typeof(Mesh), load));
            Assert.Equal(new[] { Anchor(meshing) }, GetIExecutionScopeQueryLogic.GetObjectsAssociatedWithPredecessorTasks("MeshingAnchor", load));
            Assert.Same(Anchor(geometry), GetIExecutionScopeQueryLogic.GetAnchorObjectOfFirstPredecessorTaskMatchingTaskType("Geometry", load));
            Assert.Same(Anchor(meshing), GetIExecutionScopeQueryLogic.GetImmediatePredecessorTaskMatchingTaskType("Meshing", load));
        }

        [Fact]
        public void ConnectionPriorityStopsAtTheFirstGroupThatYields()
        {
            // Structural has two predecessor groups: first (whose own predecessor is ancestor) and
            // then second. A mesh also sits at simulation level.
            var ancestor = _study.AddTask("Meshing");
            var ancestorMesh = Output(ancestor).Add(new Mesh());
            var first = _study.AddTask("Meshing", ancestor);
            var firstMesh = Output(first).Add(new Mesh());
            var second = _study.AddTask("Meshing");
            var secondMesh = Output(second).Add(new Mesh());
            var structural = _study.AddTask("Structural", first);
            structural.AddPredecessorGroup(Ref(second));
            var load = Child(Anchor(structural), "Force");
            var globalMesh = _study.Sim.Add(new Mesh());
            var outside = _study.Sim.Add(new UserObject("Material"));

            // By default the search stops at the first predecessor group that yields a mesh. So
            // neither ancestorMesh nor secondMesh appears, but the simulation-level mesh is still
            // appended at the end.
            Assert.Equal(new[] { firstMesh, globalMesh }, GetIExecutionScopeQueryLogic.GetObjects("Mesh", load));
            // With priority ignored, the expected order is: the first group's chain (firstMesh,
            // then ancestorMesh), then the second group, then simulation-level objects.
            Assert.Equal(new[] { firstMesh, ancestorMesh, secondMesh, globalMesh }, GetIExecutionScopeQueryLogic.GetObjects("Mesh", load, ignoreConnectionPriority: true));
            // An object that belongs to no task gets nothing, not even the simulation-level mesh
            // that a task-bound object would see.
            Assert.Empty(GetIExecutionScopeQueryLogic.GetObjects("Mesh", outside));
            Assert.Null(GetIExecutionScopeQueryLogic.GetInputMesh(outside));
        }

        [Fact]
        public void InputModelIsTheNearestUpstreamModel()
        {
            // The chain far → near → Structural gives two upstream models. The expected input
            // model is the nearer one, not the first one created.
            var far = _study.AddTask("Geometry");
            Output(far).Add(new Model());
            var near = _study.AddTask("Geometry", far);
            var nearModel = Output(near).Add(new Model());

            Assert.Same(nearModel, GetIExecutionScopeQueryLogic.GetInputModel(Anchor(_study.AddTask("Structural", near))));
        }

        [Fact]
        public void ImmediatePredecessorOfATypeLooksOnlyAtDirectPredecessors()
        {
            // AddChain supplies three tasks; the assertions treat geometry as two steps above
            // structural, with a task in between.
            var (geometry, _, structural) = _study.AddChain();
            var load = Child(Anchor(structural), "Force");

            // Geometry is not a direct predecessor, so the immediate lookup finds nothing, while
            // the first-matching lookup below walks further up and finds it.
            Assert.Null(GetIExecutionScopeQueryLogic.GetImmediatePredecessorTaskMatchingTaskType("Geometry", load));
            Assert.Same(Anchor(geometry), GetIExecutionScopeQueryLogic.GetAnchorObjectOfFirstPredecessorTaskMatchingTaskType("Geometry", load));
            // Asking for the object's own task type returns the containing task's anchor, so the
            // containing task counts as a match.
            Assert.Same(Anchor(structural), GetIExecutionScopeQueryLogic.GetImmediatePredecessorTaskMatchingTaskType("Structural", load));
        }

        [Fact]
        public void InputAndOutputModelAndMesh()
        {
            var geometry = _study.AddTask("Geometry");
            var model = Output(geometry).Add(new Model());
            var meshing = _study.AddTask("Meshing", geometry);
            var mesh = Output(meshing).Add(new Mesh());
            var structural = _study.AddTask("Structural", meshing);

            // Each query accepts either the task or a reference to it and returns references. The
            // assertions mix both forms on purpose.
            Assert.Equal(Ref(model), TaskModelMeshQueryLogic.GetInputModelForTask(structural));
            Assert.Equal(Ref(mesh), TaskModelMeshQueryLogic.GetInputMeshForTask(Ref(structural)));
            Assert.Equal(Ref(model), TaskModelMeshQueryLogic.GetOutputModelForTask(Ref(geometry)));
            Assert.Equal(Ref(mesh), TaskModelMeshQueryLogic.GetOutputMeshForTask(meshing));
            // Meshing outputs only a mesh, so it has no output model. Its only predecessor outputs
            // only a model, so it has no input mesh either.
            Assert.Null(TaskModelMeshQueryLogic.GetOutputModelForTask(meshing));
            Assert.Null(TaskModelMeshQueryLogic.GetInputMeshForTask(meshing));
        }

        [Fact]
        public void SettingsAndIndependentItems()
        {
            var structural = _study.AddTask("Structural");
            // Only Force and Coordinate are declared as property types. These decide which
            // settings count as defining properties.
            structural.PropertyTypes.AddRange(new[] { "Force", "Coordinate" });
            var anchor = Anchor(structural);
            var analysis = Child(anchor, "AnalysisSettings", "SimulationSetting");
            var force = Child(anchor, "Force", "SimulationSetting");
            var pressure = Child(anchor, "Pressure", "SimulationSetting");
            pressure.IsSuppressed = true;
            var coordinate = Child(anchor, "Coordinate", "IndependentUntilReferenced");
            var selection = Child(anchor, "Selection", "IndependentUntilReferenced");

            // Force is a SimulationSetting whose type is declared, so it is the only
            // property-defining setting. Pressure is not a declared type.
            Assert.Equal(new[] { force }, TaskQueryLogic.GetSimulationSettingsWhichDefineProperties(structural));
            // The plain list holds the anchor itself and AnalysisSettings. Force is left out
            // because it defines properties, and Pressure is left out because it is suppressed.
            Assert.Equal(Refs(anchor, analysis), TaskQueryLogic.GetSimulationSettings(structural, false));
            // Passing true adds suppressed settings back, so Pressure joins the list.
            Assert.Equal(Refs(anchor, analysis, pressure), TaskQueryLogic.GetSimulationSettings(structural, true));
            Assert.True(TaskQueryLogic.DoesItemDefineSimulationSettingPropertiesForContainingTask(force));
            // The same split applies to IndependentUntilReferenced items: Coordinate defines
            // properties, and Selection goes into the general list with the anchor.
            Assert.Equal(new[] { coordinate }, TaskQueryLogic.GetIndependentUntilReferencedItemsWhichDefineProperties(structural));
            Assert.Equal(Refs(anchor, selection), TaskQueryLogic.GetIndependentUntilReferencedItems(structural, false));
            Assert.False(TaskQueryLogic.DoesItemDefineIndependentUntilReferencedPropertiesForContainingTask(selection));
        }

        [Fact]
        public void ItemsUsedBySettingsLeaveOutOwnAndSuppressedObjects()
        {
            var structural = _study.AddTask("Structural");
            var force = Child(Anchor(structural), "Force", "SimulationSetting");
            var own = Child(Anchor(structural), "AnalysisSettings", "SimulationSetting");
            var external = Child(Anchor(_study.AddTask("Meshing")), "Sizing", "SimulationSetting");
            var suppressed = _study.Sim.Add(new UserObject("Pressure") { Kind = "SimulationSetting", IsSuppressed = true });
            var selection = _study.Sim.Add(new UserObject("Selection") { Kind = "IndependentUntilReferenced" });
            // Force references one object of each category, so each query below shows which
            // categories it filters out.
            foreach (var referenced in new[] { own, external, suppressed, selection })
                force.ObjectReferenceManager.Add(referenced);

            // Only the setting owned by another task survives. Settings from the same task and
            // suppressed settings are not reported as used.
            Assert.Equal(Refs(external), TaskQueryLogic.GetSimulationSettingsUsedBySimulationSettings(structural));
            Assert.Equal(Refs(selection), TaskQueryLogic.GetIndependentUntilReferencedItemsUsedBySimulationSettings(structural));
        }

        [Fact]
        public void EngineeringData()
        {
            var steel = _study.Sim.Add(new UserObject("Material") { Kind = "EngineeringDatum" });
            var aluminium = _study.Sim.Add(new UserObject("Material") { Kind = "EngineeringDatum" });
            var structural = _study.AddTask("Structural");
            // Steel is linked through a plain child of the anchor, and aluminium is not referenced
            // at all. This lets the project-wide unused query return only aluminium.
            Child(Anchor(structural), "MaterialAssignment").ObjectReferenceManager.Add(steel);

            Assert.Equal(Refs(steel), TaskQueryLogic.GetEngineeringDataUsedBySimulationSettings(structural));
            Assert.Equal(Refs(steel, aluminium), TaskQueryLogic.GetAllEngineeringDataInProject());
            Assert.Equal(Refs(aluminium), TaskQueryLogic.GetAllEngineeringDataInProjectNotUsedByAnySimulationSettingInAnyTask());
        }

        [Fact]
        public void OutputsAndAnchorObjects()
        {
            var meshing = _study.AddTask("Meshing");
            var mesh = Output(meshing).Add(new Mesh());
            // The report is a real output but is flagged as hidden from the GUI. Only the display
            // query below drops it.
            var report = Output(meshing).Add(new UserObject("Report"), showInGui: false);
            var structural = _study.AddTask("Structural");
            var load = Anchor(structural).AddChild(new Load("Force"));
            // This plain AnalysisSettings child is a non-match for both anchor queries below,
            // which return only the Load.
            Child(Anchor(structural), "AnalysisSettings");

            Assert.Equal(new[] { mesh, report }, TaskQueryLogic.GetOutputObjectsForTask(meshing));
            Assert.Equal(Refs(mesh, report), TaskQueryLogic.GetOutputObjectDataReferencesForTask(meshing));
            Assert.Equal(Refs(mesh), TaskQueryLogic.GetOutputObjectsToDisplayInGuiForTask(meshing));
            // The type filter matches the UserObject type name "Report", so the Mesh output is
            // excluded.
            Assert.Equal(new[] { report }, TaskQueryLogic.GetOutputObjectsForTaskMatchingGivenType(meshing, "Report"));
            Assert.Equal(new[] { load }, TaskQueryLogic.GetAllObjectsAssociatedWithAnchorMatchingType(structural, "Load"));
            Assert.Equal(new[] { load }, TaskQueryLogic.GetAllObjectsAssociatedWithAnchorOfInterfaceOrType<ISupportSimulationStep>(structural));
            Assert.Equal(structural.Anchor, TaskQueryLogic.GetAnchorObject(structural));
            Assert.Equal("Structural", TaskQueryLogic.GetTaskType(Ref(structural)));
        }

        [Fact]
        public void WorstValidationAndGeneratedDataState()
        {
            var structural = _study.AddTask("Structural");
            // Validation states are set to Obsolete on the anchor and Invalid on two children. The
            // expected aggregate is Invalid, so Invalid ranks worse than Obsolete.
            Anchor(structural).GetState().ValidationState = ValidationState.Obsolete;
            Child(Anchor(structural), "Selection", "IndependentUntilReferenced").GetState().ValidationState = ValidationState.Invalid;
            Child(Anchor(structural), "Result").GetState().ValidationState = ValidationState.Invalid;
            var meshing = _study.AddTask("Meshing");
            foreach (var state in new[] { GeneratedDataState.Interrupted, GeneratedDataState.Obsolete })
                Anchor(meshing).AddChild(new Mesh { Kind = "SimulationSetting" }).GeneratedDataInfo.GeneratedDataState = state;

            Assert.Equal(ValidationState.Invalid, TaskQueryLogic.GetValidationState(Ref(structural)));
            // Meshing has no validation states set, and Structural has no generated data, so both
            // report UpToDate. The extension-method forms give the same results as the static
            // queries.
            Assert.Equal(ValidationState.UpToDate, meshing.GetValidationState());
            Assert.Equal(GeneratedDataState.Interrupted, TaskQueryLogic.GetGeneratedDataState(Ref(meshing)));
            Assert.Equal(GeneratedDataState.UpToDate, structural.GetGeneratedDataState());
        }

        [Fact]
        public void CanDuplicateTaskFollowsTheOperationValidator()
        {
            // The block is registered against the anchor type name "SingletonAnchor", so it
            // affects only tasks whose type is Singleton.
            NonExtensibleOperationValidator.DisableOperationForType(NonExtensibleRequiredDynamicCommand.DuplicateTaskCommandName, "SingletonAnchor");

            Assert.False(TaskQueryLogic.CanDuplicateTask(_study.AddTask("Singleton")));
            Assert.True(TaskQueryLogic.CanDuplicateTask(_study.AddTask("Structural")));
        }

        [Fact]
        public void InvalidTasksAreRejected()
        {
            var structural = _study.AddTask("Structural");

            // A null task raises ArgumentNullException. A task with no anchor reference, or with a
            // reference to its output container instead of an anchor, raises ArgumentException.
            Assert.Throws<ArgumentNullException>(() => TaskQueryLogic.GetSimulationSettings(null, false));
            Assert.Throws<ArgumentException>(() => TaskQueryLogic.GetSimulationSettings(new Task("Structural", null), false));
            Assert.Throws<ArgumentException>(() => TaskQueryLogic.GetSimulationSettings(new Task("Structural", Ref(Output(structural))), false));
        }

        [Fact]
        public void TopologyProtectionReferences()
        {
            var geometry = _study.AddTask("Geometry");
            var body = Output(geometry).Add(new Model()).AddChild(new UserObject("Body"));
            var otherBody = Output(_study.AddTask("Geometry")).Add(new Model()).AddChild(new UserObject("Body"));
            var meshing = _study.AddTask("Meshing", geometry);
            // Sizing sits on a body that comes from this meshing task's own geometry predecessor.
            var sizing = Anchor(meshing).AddChild(new MeshControl("Sizing"));
            sizing.LocationSets.Add(new LocationSet(Ref(body)));
            // Inflation sits on a body from an unrelated geometry task, and Method has no
            // location. Neither is expected in the result.
            Anchor(meshing).AddChild(new MeshControl("Inflation")).LocationSets.Add(new LocationSet(Ref(otherBody)));
            Child(Anchor(meshing), "Method");
            ProtectedTopologyRepository.Instance.Items.Add(new ProtectedTopologyProvider("MeshingAnchor"));
            // The same provider type is registered twice, yet the expected set lists sizing once.
            ProtectedTopologyRepository.Instance.Items.Add(new ProtectedTopologyProvider("MeshingAnchor"));

            Assert.Equal(Refs(sizing), TaskQueryLogic.GetTopologyProtectionReferenceSetForTask(meshing));
            // A new meshing task with no controls yields an empty set rather than failing.
            Assert.Empty(TaskQueryLogic.GetTopologyProtectionReferenceSetForTask(_study.AddTask("Meshing")));
        }

        [Fact]
        public void TaskKinds()
        {
            // The long display name for the metadata identifier "Meshing" is "Meshing Task".
            Assert.Equal("Meshing Task", TaskRepositoryQueryLogic.GetLongDisplayNameForTaskMetadataIdentifier("Meshing"));
            Assert.Equal(new[] { "GeometryAnchor", "MeshingAnchor", "StructuralAnchor" }, TaskRepositoryQueryLogic.GetAllAnchorObjectTypeNames());
            // An unknown identifier throws UserReadableFailureException, and the message names the
            // identifier that was asked for.
            var failure = Assert.Throws<UserReadableFailureException>(() => TaskRepositoryQueryLogic.GetLongDisplayNameForTaskMetadataIdentifier("Acoustics"));
            Assert.Contains("Acoustics", failure.Message);
        }

        [Fact]
        public void JournalVariableNames()
        {
            // "Pump Housing" becomes camel case with a "Component" suffix.
            Assert.Equal("pumpHousingComponent", JournalVariableNameLogic.BuildJournalResultVariableNameForTaskComponent("Pump Housing"));
            // The group variant trims the surrounding spaces before camel-casing and appends
            // "Group".
            Assert.Equal("pumpHousingGroup", JournalVariableNameLogic.BuildJournalResultVariableNameForTaskGroup("  Pump Housing "));
        }
    }
}
