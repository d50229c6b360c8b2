using Melmedex.Study.Core.Objects;
using Xunit;
using static Melmedex.Study.Tasks.Logic.Queries.Tests.Study;

namespace Melmedex.Study.Tasks.Logic.Queries.Tests
{
    public class TaskGraphTests
    {
        [Fact]
        public void Job01_TaskContainingAnObject()
        {
            var study = new Study();
            var task = study.AddTask("Structural");
            var load = Child(Child(Anchor(task), "Loads"), "Force", "SimulationSetting");

            Assert.Same(task, UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(load));
            Assert.Same(task, UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(Ref(load)));
            Assert.Same(task, new UserObjectToTaskQueryLogicAdapter().GetTaskThatContainsUserObject(load));
            Assert.Same(Anchor(task), UserObjectToTaskQueryLogic.GetTaskAnchorObjectThatContainsUserObject(load));
            Assert.Null(UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(study.Sim.Add(new UserObject("Material"))));
        }
    }
}
