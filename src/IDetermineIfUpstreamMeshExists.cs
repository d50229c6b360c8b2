using Melmedex.Study.Core.Objects;

namespace Melmedex.Study.Tasks.ValidationJob.Queries
{
    /// <summary>
    /// Tells whether a task upstream of the object's task supplies a mesh.
    /// </summary>
    public interface IDetermineIfUpstreamMeshExists
    {
        bool HasUpstreamMesh(UserObject objectInTask);

        bool HasUpstreamBatchMesh(UserObject objectInTask);
    }
}
