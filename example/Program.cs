// Builds a small study in the host stand-in (stubs/) and prints what a few task queries answer.
using System;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.State;
using Melmedex.Study.Tasks;
using Melmedex.Study.Tasks.Groups;
using Melmedex.Study.Tasks.Logic.Queries;
using Melmedex.Study.Tasks.Logic.Queries.Core;
using Melmedex.Study.Tasks.ProjectSchematicIntegration;

// Each kind must be registered before AddTask runs, because AddTask looks up the kind's anchor
// type by identifier with First.
foreach (var (identifier, name, anchorType) in new[] { ("Geometry", "Geometry", "GeometryImport"), ("Meshing", "Mesh", "MeshSettings"), ("Structural", "Static Structural", "StaticStructural") })
{
    // Both methods start from the task's anchor user object, and the null-conditional gives a null
    // reference when the query finds no model or mesh.
    TaskRepository.Instance.Register(new TaskMetadata
    {
        TaskMetadataIdentifier = identifier,
        LongDisplayName = name,
        AnchorObjectType = anchorType,
        GetInputModelMethod = task => GetIExecutionScopeQueryLogic.GetInputModel(task.Anchor.Bind<UserObject>())?.GetDataReference(),
        GetInputMeshMethod = task => GetIExecutionScopeQueryLogic.GetInputMesh(task.Anchor.Bind<UserObject>())?.GetDataReference(),
    });
}

// NewProject replaces the task cache and the schematic, so it has to come before AddTask. Tasks
// cached before it would be dropped.
var study = DataContainerHelper.NewProject();
var geometry = AddTask("Geometry", new Model());
var meshing = AddTask("Meshing", new Mesh(), geometry);
// Structural gets no output object, so its TaskOutput stays empty. The three tasks form the chain
// Geometry, Meshing, Structural.
var structural = AddTask("Structural", null, meshing);
// Both objects are children of Structural's anchor, which lets the queries below trace the load
// back to the Structural task.
var analysisSettings = structural.Anchor.Bind<UserObject>().AddChild(new UserObject("AnalysisSettings") { Kind = "SimulationSetting" });
var load = structural.Anchor.Bind<UserObject>().AddChild(new Load("Force") { Kind = "SimulationSetting" });
load.SetProperty("Name", "Force Load");
// The obsolete child is in place before Structural's validation state is read below.
analysisSettings.GetState().ValidationState = ValidationState.Obsolete;
// Only Geometry and Meshing are grouped; Structural stays outside any group.
study.Add(new TaskGroup { geometry, meshing });

// The result is used without a null check further down, so the printout relies on this query
// returning a reference.
var inputMesh = TaskModelMeshQueryLogic.GetInputMeshForTask(structural);
Console.WriteLine($"Task containing the load: {UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(load).TaskType}");
Console.WriteLine($"Leaf tasks: {string.Join(", ", ProjectQueryLogic.GetAllLeafTasksInProject(CurrentContext.AsQueryContext).Select(TaskQueryLogic.GetTaskType))}");
Console.WriteLine($"Upstream mesh for the load: {new HasUpstreamMeshQueryLogic().HasUpstreamMesh(load)}");
Console.WriteLine($"Input mesh of Structural: {inputMesh.Bind<UserObject>().TypeString} from the {TaskContainerHelper.GetTaskForContainer(inputMesh.Container).TaskType} task");
Console.WriteLine($"Validation state of Structural: {structural.GetValidationState()}");
Console.WriteLine($"Journal variable of \"{load.GetProperty("Name")}\": {JournalVariableNameLogic.BuildJournalResultVariableNameForTaskComponent((string)load.GetProperty("Name"))}");

// A task in its own container, its output holding the given object, after the given predecessors.
static Task AddTask(string type, UserObject output, params Task[] predecessors)
{
    // This container type is the one that TaskContainerHelper.IsTaskContainerType accepts.
    var container = new DataObjectContainer(TaskContainerHelper.TaskContainerType);
    var anchorType = TaskRepository.Instance.First(kind => kind.TaskMetadataIdentifier == type).AnchorObjectType;
    // The anchor is added before the task that refers to it. In a fresh container, the anchor gets
    // id 1, the task id 2 and the output id 3.
    var task = container.Add(new Task(type, container.Add(new UserObject(anchorType)).GetDataReference()));
    var taskOutput = container.Add(new TaskOutput());
    if (output != null)
        taskOutput.Add(output);
    // All the predecessors go into a single predecessor group.
    if (predecessors.Length > 0)
        task.AddPredecessorGroup(predecessors.Select(p => p.GetDataReference()).ToArray());
    // Caching the task lets TaskCacheClient.TryGetTask find it from its anchor reference.
    TaskCacheClient.Instance.Add(task);
    return task;
}
