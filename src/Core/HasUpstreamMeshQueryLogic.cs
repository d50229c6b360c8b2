using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core.Interfaces;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Tasks.ValidationJob.Queries;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Melmedex.Core.Commands;

namespace Melmedex.Study.Tasks.Logic.Queries.Core
{
	/// <summary>
	/// An implementation of <see cref="IDetermineIfUpstreamMeshExists"/>.
	/// </summary>
	public class HasUpstreamMeshQueryLogic : IDetermineIfUpstreamMeshExists
	{	

		/// <summary>
		/// The containing task may be null when the object is in no task; that value is passed to
		/// the traversal unchanged.
		/// </summary>
		public bool HasUpstreamMesh(UserObject objectInTask)
		{
			Task task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(objectInTask);


			// create a visitor to look for mesh supplier
			MeshSupplierVisitor visitor = new MeshSupplierVisitor();

			// The traversal starts from the task's predecessors, so the task itself is never
			// tested even if it is a meshing task.
			var results = TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(CurrentContext.AsQueryContext, visitor, task);

			// we just care that at least one mesh supplier is found
			return results.Any();
		}

		/// <summary>
		/// Differs from HasUpstreamMesh only in the visitor, which accepts "Meshing" tasks alone.
		/// </summary>
		public bool HasUpstreamBatchMesh(UserObject objectInTask)
		{
			Task task = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(objectInTask);
			
			// create a visitor to look for mesh supplier
			BatchMeshSupplierVisitor visitor = new BatchMeshSupplierVisitor();

			var results = TaskGraphTraversalQueryLogic.GetMatchingTasksByTraversingGraphStartingWithPredecessorsOfGivenTask(CurrentContext.AsQueryContext, visitor, task);

			// we just care that at least one mesh supplier is found
			return results.Any();
		}
	}

	/// <summary>
	/// Visitor to traverse the chain of <see cref="Task"/> instances up until it finds
	/// a <see cref="Task"/> whose task type is "Meshing".
	  /// </summary>
	public class BatchMeshSupplierVisitor : ITaskVisitor
	{
		/// <summary>
		/// Returns true if the given task's task type is "Meshing".
		/// </summary>
		/// <param name="task">Task to be tested to see if it is a Meshing task.</param>
		/// <returns>True if the given task is a Meshing task, false otherwise.</returns>
		public bool IsMatch(Task task)
		{
			// Case-sensitive ordinal comparison, so any other spelling or casing of the type does
			// not match.
			if (task.TaskType.Equals("Meshing"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stops at the first match, which is enough because callers only check that any match
		/// exists.
		/// </summary>
		public bool StopTraversal(bool isMatch)
		{
			return isMatch;
		}
	}
	/// <summary>
	/// Visitor to traverse the chain of <see cref="Task"/> instances up until it finds a mesh supplying task.
	/// </summary>
	public class MeshSupplierVisitor : ITaskVisitor
	{
		/// <summary>
		/// Returns true if the given task's task type is "Meshing" or "Mesh Modeling".
		/// </summary>
		/// <param name="task">Task to be tested to see if it supplies a mesh.</param>
		/// <returns>True if the given task supplies a mesh.</returns>
		public bool IsMatch(Task task)
		{
			if (task.TaskType.Equals("Meshing"))
			{
				return true;
			}
			// "Mesh Modeling" also counts as a mesh supplier here, unlike in
			// BatchMeshSupplierVisitor.
			if (task.TaskType.Equals("Mesh Modeling"))
			{
				return true;
			}
			return false;
		}

		public bool StopTraversal(bool isMatch)
		{
			return isMatch;
		}
	}
}
