/*
 * Instance wrapper that forwards to the static task lookup through a virtual, overridable method.
 */
using Melmedex.Study.Core.Objects;

namespace Melmedex.Study.Tasks.Logic.Queries
{
    public class UserObjectToTaskQueryLogicAdapter
    {
        public virtual Task GetTaskThatContainsUserObject(UserObject item)
        {
            return UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(item);
        }
    }
}
