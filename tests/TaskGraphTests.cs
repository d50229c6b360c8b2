/*
 * Checks how task, task-group and project-level queries move through the predecessor graph built
 * by the Study helper. Each test creates its own Study and passes the Ctx member from the static
 * import to the project and traversal queries. Queries whose names include TaskGroup are expected
 * to report a group in place of any task it contains. A group's predecessors come only from tasks
 * outside it. A small ITaskVisitor records every task it is asked about, so traversal order and
 * single visits can be asserted.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Tasks.Logic.Queries.Core;
using Xunit;
using static Melmedex.Study.Tasks.Logic.Queries.Tests.Study;

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    public class TaskGraphTests
    {
        [Fact]
        public void TaskContainingAnObject()
        {
            var study = new Study();
            var task = study.AddTask("Structural");
            // The Force object is nested two levels below the anchor, under Loads. Lookup still
            // resolves to the owning task, and the object, reference and adapter forms agree.
            var load = Child(Child(Anchor(task), "Loads"), "Force", "SimulationSetting");

            Assert.Same(task, UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(load));
            Assert.Same(task, UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(Ref(load)));
            Assert.Same(task, new UserObjectToTaskQueryLogicAdapter().GetTaskThatContainsUserObject(load));
            Assert.Same(Anchor(task), UserObjectToTaskQueryLogic.GetTaskAnchorObjectThatContainsUserObject(load));
            Assert.Null(UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(study.Sim.Add(new UserObject("Material"))));
        }

        [Fact]
        public void TaskOrGroupOfAnObjectIsTheGroupOfAGroupedTask()
        {
            var study = new Study();
            var grouped = study.AddTask("Meshing");
            var single = study.AddTask("Structural");
            var group = study.AddGroup(grouped);

            // A child of a grouped task resolves to its group, while an ungrouped task's anchor
            // resolves to the task itself.
            Assert.Equal(Ref(group), UserObjectToTaskOrTaskGroupQueryLogic.GetTaskOrTaskGroupThatContainsUserObject(Ref(Child(Anchor(grouped), "Sizing"))));
            Assert.Equal(Ref(single), UserObjectToTaskOrTaskGroupQueryLogic.GetTaskOrTaskGroupThatContainsUserObject(Anchor(single)));
            Assert.Null(UserObjectToTaskOrTaskGroupQueryLogic.GetTaskOrTaskGroupThatContainsUserObject(study.Sim.Add(new UserObject("Material"))));
        }

        [Fact]
        public void ListingTasksGroupsAndRoots()
        {
            var study = new Study();
            var geometry = study.AddTask("Geometry");
            var meshing = study.AddTask("Meshing", geometry);
            var first = study.AddTask("Structural", meshing);
            var second = study.AddTask("Structural", meshing);
            var group = study.AddGroup(geometry, meshing);

            // The task list follows creation order. In the mixed list the group replaces geometry
            // and meshing and comes first.
            Assert.Equal(Refs(geometry, meshing, first, second), ProjectQueryLogic.GetAllTaskReferencesInProject(Ctx));
            Assert.Equal(new[] { first, second }, ProjectQueryLogic.GetAllTasksInProjectOfType("Structural"));
            Assert.Equal(new[] { group }, ProjectQueryLogic.GetAllTaskGroupsInProject());
            Assert.Equal(Refs(group, first, second), ProjectQueryLogic.GetAllTaskGroupReferencesAndTaskReferencesInProject(Ctx));
            // Only geometry has no predecessors, so it is the single root.
            Assert.Equal(Refs(geometry), ProjectQueryLogic.GetAllRootTasksInProject(Ctx));
            Assert.True(ProjectQueryLogic.IsAnchorObjectForAnyTask(Anchor(first)));
            Assert.False(ProjectQueryLogic.IsAnchorObjectForAnyTask(Child(Anchor(first), "Force")));
        }

        [Fact]
        public void LeafTasksAndGroups()
        {
            var study = new Study();
            var (geometry, meshing, structural) = study.AddChain();
            var modal = study.AddTask("Modal", meshing);
            var group = study.AddGroup(geometry, meshing);
            var leafGroup = study.AddGroup(modal);

            // Structural and modal both branch from meshing and have no successors. In the mixed
            // query modal collapses into leafGroup, and the geometry/meshing group is not a leaf.
            Assert.Equal(Refs(structural, modal), ProjectQueryLogic.GetAllLeafTasksInProject(Ctx));
            Assert.Equal(Refs(leafGroup, structural), ProjectQueryLogic.GetAllLeafTasksOrTaskGroupsInProject(Ctx));
            Assert.Equal(Refs(structural, modal), ProjectQueryLogic.GetLeafTasksWithGivenTaskInPredecessorChain(Ctx, Ref(geometry)));
            // A leaf task counts as lying in its own predecessor chain, so it returns itself.
            Assert.Equal(Refs(modal), ProjectQueryLogic.GetLeafTasksWithGivenTaskInPredecessorChain(Ctx, Ref(modal)));
            // Inside the group, geometry has a successor (meshing) and meshing does not, so
            // meshing is the group's only leaf.
            Assert.Equal(new[] { meshing }, ProjectQueryLogic.FindLeafTasksInGroup(group));
        }

        [Fact]
        public void SuccessorsAndDownstream()
        {
            var study = new Study();
            var geometry = study.AddTask("Geometry");
            var meshing = study.AddTask("Meshing", geometry);
            var first = study.AddTask("Structural", meshing);
            var second = study.AddTask("Thermal", first);
            var group = study.AddGroup(first, second);

            // At task level the successor of meshing is first. The group-aware form reports the
            // group that contains first.
            Assert.Equal(Refs(first), TaskGraphManagementQueryLogic.GetSuccessors(Ctx, Ref(meshing)));
            Assert.Equal(Refs(group), TaskGraphManagementQueryLogic.GetSuccessorsOfTaskOrTaskGroup(Ctx, Ref(meshing)));
            // Second is inside the same group as first, so neither first nor the group has any
            // successors outside that group.
            Assert.Empty(TaskGraphManagementQueryLogic.GetSuccessorsOfTaskOrTaskGroup(Ctx, Ref(first)));
            Assert.Empty(TaskGraphManagementQueryLogic.GetSuccessorsOfTaskOrTaskGroup(Ctx, Ref(group)));
            // Downstream of geometry, the group-aware query collapses first and second into the
            // group, while the task query lists all three tasks.
            Assert.Equal(Refs(meshing, group), TaskGraphManagementQueryLogic.GetAllDownstreamTasksOrTaskGroups(Ref(geometry)));
            Assert.Equal(Refs(meshing, first, second), TaskGraphManagementQueryLogic.GetAllDownstreamTasks(Ref(geometry)));
        }

        [Fact]
        public void SimulationProcesses()
        {
            var study = new Study();
            var (geometry, meshing, structural) = study.AddChain();
            var modal = study.AddTask("Modal", meshing);
            var group = study.AddGroup(geometry, meshing);

            // The processes for a task are the leaf tasks reached from it. From geometry these are
            // both branches, and modal, being a leaf, yields only itself.
            Assert.Equal(Refs(structural, modal), TaskGraphManagementQueryLogic.GetSimulationProcessesForTask(Ctx, Ref(geometry), null));
            Assert.Equal(Refs(modal), TaskGraphManagementQueryLogic.GetSimulationProcessesForTask(Ctx, Ref(modal), null));
            Assert.Equal(Refs(structural, modal), TaskGraphManagementQueryLogic.GetSimulationProcessesForTaskOrTaskGroup(Ctx, Ref(group)));
            // The full graph for structural lists its upstream chain with geometry and meshing
            // collapsed into their group, then structural itself.
            Assert.Equal(Refs(group, structural), TaskGraphManagementQueryLogic.GetFullSimulationProcessGraph(Ref(structural)));
            Assert.Empty(TaskGraphManagementQueryLogic.GetFullSimulationProcessGraph(Ref(group)));
        }

        [Fact]
        public void PredecessorsCollapseGroupedTasks()
        {
            var study = new Study();
            var (geometry, meshing, structural) = study.AddChain();
            var group = study.AddGroup(geometry, meshing);

            Assert.Equal(Refs(group), TaskGraphManagementQueryLogic.GetPredecessorsOfTaskOrTaskGroup(Ref(structural)));
            Assert.Empty(TaskGraphManagementQueryLogic.GetPredecessorsOfTaskOrTaskGroup(Ref(group)));
            // The pair (geometry, structural) is expected true because geometry lies upstream of
            // structural. The pair (structural, group) is false because the group has no
            // predecessors outside itself.
            Assert.True(TaskGraphManagementQueryLogic.HasGivenTaskReferenceInRecursivePredecessors(Ref(geometry), Ref(structural)));
            Assert.False(TaskGraphManagementQueryLogic.HasGivenTaskReferenceInRecursivePredecessors(Ref(structural), Ref(group)));
        }

        [Fact]
        public void GroupPredecessorsComeFromOutsideTheGroup()
        {
            var study = new Study();
            var (geometry, meshing, structural) = study.AddChain();
            var group = study.AddGroup(meshing, structural);

            // The edge from meshing to structural lies inside the group, so only geometry, outside
            // the group, counts as a predecessor.
            Assert.Equal(Refs(geometry), TaskGraphManagementQueryLogic.GetPredecessorsOfTaskOrTaskGroup(Ref(group)));
            Assert.Equal(new[] { geometry }, TaskGroupQueryLogic.FindPredecessorsToTaskGroup(group));
        }

        /// <summary>
        /// A test visitor that matches tasks by TaskType and can either stop at a match or keep
        /// going.
        /// </summary>
        private sealed class TypeVisitor : ITaskVisitor
        {
            private readonly string _type;
            private readonly bool _stopOnMatch;
            /// <summary>
            /// Records every task passed to IsMatch, in call order, so tests can check visiting
            /// order and that no task is visited twice.
            /// </summary>
            public readonly List<Task> Tested = new List<Task>();

            public TypeVisitor(string type, bool stopOnMatch = true)
            {
                _type = type;
                _stopOnMatch = stopOnMatch;
            }

            public bool IsMatch(Task task)
            {
                Tested.Add(task);
                return task.TaskType == _type;
            }

            /// <summary>
            /// With stopOnMatch false this always returns false, so traversal continues past
            /// matches.
            /// </summary>
            public bool StopTraversal(bool isMatch) => _stopOnMatch && isMatch;
        }

        [Fact]
        public void VisitorTraversal()
        {
            var study = new Study();
            var geometry = study.AddTask("Geometry");
            var coarse = study.AddTask("Meshing", geometry);
            var fine = study.AddTask("Meshing", coarse);
            var structural = study.AddTask("Structural", fine);

            // The chain is geometry → coarse → fine → structural. Starting from the leaf's
            // predecessors, fine matches and stops the climb. Without stopping, coarse is found
            // next, nearest first.
            Assert.Equal(new[] { fine }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfLeafTasks(Ctx, new TypeVisitor("Meshing")));
            Assert.Equal(new[] { fine, coarse }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfLeafTasks(Ctx, new TypeVisitor("Meshing", false)));
            // Starting from fine's predecessors skips fine itself, whereas starting with the given
            // task tests fine first. The task and reference overloads agree.
            Assert.Equal(new[] { coarse }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(Ctx, new TypeVisitor("Meshing"), fine));
            Assert.Equal(new[] { coarse }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(Ctx, new TypeVisitor("Meshing"), Ref(fine)));
            Assert.Equal(new[] { fine }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithGivenTask(Ctx, new TypeVisitor("Meshing"), fine));
            Assert.Equal(new[] { fine }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithGivenTask(Ctx, new TypeVisitor("Meshing"), Ref(fine)));
            Assert.Equal(new[] { structural }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithLeafTasks(Ctx, new TypeVisitor("Structural")));
            // Walking from geometry toward the leaves, coarse is the first Meshing task reached,
            // and the stop prevents reaching fine.
            Assert.Equal(new[] { coarse }, new TaskGraphTraversalQueryLogicAdapter().GetMatchingTasksByTraversingGraphFromRootToLeavesStartingWithGivenTasks(Ctx, new TypeVisitor("Meshing"), Refs(geometry)));
        }

        [Fact]
        public void TraversalTestsATaskReachedTwiceOnce()
        {
            var study = new Study();
            var geometry = study.AddTask("Geometry");
            var structural = study.AddTask("Structural", geometry);
            var thermal = study.AddTask("Thermal", geometry);
            // This forms a diamond: geometry feeds both structural and thermal, and coupled
            // depends on both.
            var coupled = study.AddTask("Coupled", structural, thermal);
            var visitor = new TypeVisitor("None");

            Assert.Empty(TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(Ctx, visitor, coupled));
            // The recorded order shows the walk goes depth-first through structural up to geometry
            // before trying thermal. Geometry, reachable by both paths, is tested only once.
            Assert.Equal(new[] { structural, geometry, thermal }, visitor.Tested);
            visitor.Tested.Clear();
            // Going downstream from geometry, coupled is reached by two paths but is returned
            // once.
            Assert.Equal(new[] { coupled }, TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphFromRootToLeavesStartingWithGivenTasks(Ctx, new TypeVisitor("Coupled"), Refs(geometry)));
        }

        [Fact]
        public void UpstreamMesh()
        {
            var study = new Study();
            var meshModeling = study.AddTask("Mesh Modeling");
            var afterMeshModeling = study.AddTask("Structural", meshModeling);
            var meshing = study.AddTask("Meshing");
            var afterMeshing = study.AddTask("Structural", meshing);
            var logic = new HasUpstreamMeshQueryLogic();

            // A Mesh Modeling predecessor counts as an upstream mesh but not as a batch mesh. A
            // Meshing predecessor counts as a batch mesh, even when asked from a child object.
            Assert.True(logic.HasUpstreamMesh(Anchor(afterMeshModeling)));
            Assert.False(logic.HasUpstreamBatchMesh(Anchor(afterMeshModeling)));
            Assert.True(logic.HasUpstreamBatchMesh(Child(Anchor(afterMeshing), "Force")));
            // The meshing task's own anchor has no predecessors and does not count as having an
            // upstream mesh.
            Assert.False(logic.HasUpstreamMesh(Anchor(meshing)));
        }

        [Fact]
        public void TaskGroups()
        {
            var study = new Study();
            var geometry = study.AddTask("Geometry");
            var meshing = study.AddTask("Meshing", geometry);
            var oldGroup = study.AddGroup(meshing);
            var newGroup = study.AddGroup();

            // Moving meshing out of oldGroup leaves that group empty. The assertions expect the
            // group to be removed, so its reference is no longer alive and only newGroup remains.
            TaskGroupQueryLogic.MoveTaskToTaskGroup(meshing, newGroup);

            Assert.Same(newGroup, TaskGroupQueryLogic.GetTaskGroupForTask(meshing));
            Assert.Null(TaskGroupQueryLogic.GetTaskGroupForTask(geometry));
            Assert.False(Ref(oldGroup).IsAlive);
            Assert.Equal(new[] { newGroup }, ProjectQueryLogic.GetAllTaskGroupsInProject());
            // Geometry is ungrouped and feeds meshing, so it becomes newGroup's predecessor.
            Assert.Equal(new[] { geometry }, TaskGroupQueryLogic.FindPredecessorsToTaskGroup(newGroup));

            var structural = study.AddTask("Structural", meshing);
            newGroup.Add(structural);
            // Moving meshing into the group it is already in keeps a single entry, and meshing
            // stays ahead of the later-added structural.
            TaskGroupQueryLogic.MoveTaskToTaskGroup(meshing, newGroup);
            Assert.Equal(new[] { meshing, structural }, newGroup.GetTasks());
        }
    }
}
