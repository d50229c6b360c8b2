namespace Melmedex.Study.Tasks
{
    /// <summary>
    /// Decides, task by task, which tasks a graph traversal collects and where it stops.
    /// </summary>
    public interface ITaskVisitor
    {
        bool IsMatch(Task task);

        bool StopTraversal(bool isMatch);
    }
}
