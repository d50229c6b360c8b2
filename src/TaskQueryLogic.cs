/*
 * Answers read-only questions about a Task by starting from its anchor UserObject. It finds which
 * simulation settings and IndependentUntilReferenced items belong to the task, what engineering
 * data and settings they reference, what outputs the task's container holds, and the worst
 * validation or generated-data state among them. Most public queries first call ValidateInputTask,
 * then take a read lock on the anchor's container through
 * ContainerLockHelper.TakeReadLockIfNecessary before binding the anchor. The Get...UserObjects
 * helpers put the anchor first, followed by the matching children, so each such collection
 * includes the anchor whatever its kind. The property-defining queries keep items whose TypeString
 * is in task.PropertyTypes, and GetSimulationSettings and GetIndependentUntilReferencedItems keep
 * the opposite set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Interfaces;
using Melmedex.Study.Core.Common.Meshing;
using Melmedex.Study.Core.Contracts.DynamicCommands;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.ReferenceManager.Contracts;
using Melmedex.Study.Core.SolverManager;
using Melmedex.Study.Core.State;
using Melmedex.Utilities;



namespace Melmedex.Study.Tasks.Logic.Queries
{
	/// <summary>
	/// Provides queries which are specific to the Task object.
	/// </summary>
	public static class TaskQueryLogic
	{
		/// <summary>
		/// Returns the anchor and its SimulationSetting children whose type is listed in the task's
		/// PropertyTypes. The candidate list is built as a List while the read lock is held. The
		/// Where filter is deferred, so it runs only when the caller enumerates the result.
		/// </summary>
		public static IEnumerable<UserObject> GetSimulationSettingsWhichDefineProperties(Task task)
		{
			ValidateInputTask(task);

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var simulationSettings = GetSimulationSettingUserObjects(task.Anchor.Bind<UserObject>());

				// The anchor is always a candidate, but it passes the filter only if its own kind
				// is SimulationSetting. For example, with PropertyTypes {"A"} and
				// SimulationSetting children of types A and B, only the child of type A is
				// returned.
				return simulationSettings.Where(item => DoesItemDefineSimulationSettingPropertiesForTask(item, task));
			}
		}

		/// <summary>
		/// Finds the task that owns the item and applies the same test as the two-argument
		/// overload.
		/// </summary>
		public static bool DoesItemDefineSimulationSettingPropertiesForContainingTask(UserObject item)
		{
			var t = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(item);

			return DoesItemDefineSimulationSettingPropertiesForTask(item, t);
		}

		public static bool DoesItemDefineSimulationSettingPropertiesForTask(UserObject item, Task task)
		{
			// The && short-circuits, so task.PropertyTypes is read only when the item's kind is
			// SimulationSetting.
			return (item.GetKind() == "SimulationSetting") && task.PropertyTypes.Contains(item.TypeString);
		}

		/// <summary>
		/// Works like GetSimulationSettingsWhichDefineProperties, but for the
		/// IndependentUntilReferenced kind.
		/// </summary>
		public static IEnumerable<UserObject> GetIndependentUntilReferencedItemsWhichDefineProperties(Task task)
		{
			ValidateInputTask(task);

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var independentItems = GetIndependentUntilReferencedUserObjects(task.Anchor.Bind<UserObject>());

				return independentItems.Where(item => DoesItemDefineIndependentUntilReferencedPropertiesForTask(item, task));
			}
		}

		public static bool DoesItemDefineIndependentUntilReferencedPropertiesForContainingTask(UserObject item)
		{
			var t = UserObjectToTaskQueryLogic.GetTaskThatContainsUserObject(item);

			return DoesItemDefineIndependentUntilReferencedPropertiesForTask(item, t);
		}

		public static bool DoesItemDefineIndependentUntilReferencedPropertiesForTask(UserObject item, Task task)
		{
			return (item.GetKind() == "IndependentUntilReferenced") && task.PropertyTypes.Contains(item.TypeString);
		}

		/// <summary>
		/// Returns the complement of the property-defining query. It keeps settings whose
		/// TypeString is not in PropertyTypes, including the anchor itself. For example, with
		/// PropertyTypes {"A"}, an anchor of type T and SimulationSetting children of types A and
		/// B, it returns references to the anchor and to B. When includeSuppressed is true, the
		/// child lookup also passes GetObjectsFlags.IncludeSuppressed.
		/// </summary>
		public static IEnumerable<DataReference> GetSimulationSettings(Task task, bool includeSuppressed)
		{
			ValidateInputTask(task);

			IEnumerable<UserObject> simSettings;
			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchor = task.Anchor.Bind<UserObject>();

				simSettings = includeSuppressed
					? GetSimulationSettingUserObjectsIncludingSuppressed(anchor)
					: GetSimulationSettingUserObjects(anchor);
			}

			// The candidate list is complete before the lock is released. Only this filter and the
			// projection to DataReference run later, when the result is enumerated.
			return simSettings.Where(obj => !task.PropertyTypes.Contains(obj.TypeString)).Select(obj => obj.GetDataReference());
		}
		/// <summary>
		/// Works like GetSimulationSettings, but for the IndependentUntilReferenced kind.
		/// </summary>
		public static IEnumerable<DataReference> GetIndependentUntilReferencedItems(Task task, bool includeSuppressed)
		{
			ValidateInputTask(task);
			
			IEnumerable<UserObject> items;
			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchor = task.Anchor.Bind<UserObject>();

				items = includeSuppressed
					? GetIndependentUntilReferencedUserObjectsIncludingSuppressed(anchor)
					: GetIndependentUntilReferencedUserObjects(anchor);
			}

			return items.Where(obj => !task.PropertyTypes.Contains(obj.TypeString)).Select(obj => obj.GetDataReference());
		}
		public static IEnumerable<DataReference> GetEngineeringDataUsedBySimulationSettings(Task task)
		{
			return GetEngineeringDataUserObjectsUsedBySimulationSettings(task).Select(engineeringDatum => engineeringDatum.GetDataReference());
		}

		/// <summary>
		/// Collects each child that is itself an EngineeringDatum, plus every EngineeringDatum that
		/// each child references. The anchor's own references are not examined here. The list is
		/// not deduplicated, so a datum referenced by two children appears twice.
		/// </summary>
		public static IEnumerable<UserObject> GetEngineeringDataUserObjectsUsedBySimulationSettings(Task task)
		{
			ValidateInputTask(task);

			List<UserObject> engineeringData = new List<UserObject>();

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchor = task.Anchor.Bind<UserObject>();

				foreach (var child in anchor.GetChildObjects<UserObject>(GetObjectsFlags.Default))
				{
					if (TypeCategoryManager.IsKind(child, "EngineeringDatum"))
					{
						engineeringData.Add(child);
					}

					engineeringData.AddRange(child.ObjectReferenceManager.GetUserObjectsReferenced().Where(
						referencedObject => TypeCategoryManager.IsKind(referencedObject, "EngineeringDatum")));
				}
			}

			return engineeringData;
		}

		/// <summary>
		/// Builds a set of the anchor and its children. It then gathers the SimulationSettings
		/// referenced by any member of that set, as long as the referenced object is outside the
		/// set and not suppressed. The HashSet makes the Contains test cheap and holds the anchor
		/// only once, even if it is also returned as a child. Results from different members are
		/// not deduplicated.
		/// </summary>
		public static IEnumerable<DataReference> GetSimulationSettingsUsedBySimulationSettings(Task task)
		{
			ValidateInputTask(task);

			List<UserObject> simulationSettings = new List<UserObject>();

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchor = task.Anchor.Bind<UserObject>();

				var allObjectsAssociatedWithAnchor = new HashSet<UserObject>(anchor.GetChildObjects<UserObject>(GetObjectsFlags.Default))
					{
						anchor
					};

				foreach (var associatedObject in allObjectsAssociatedWithAnchor)
				{
					simulationSettings.AddRange(associatedObject.ObjectReferenceManager.GetUserObjectsReferenced().Where(referencedObject
						=> TypeCategoryManager.IsKind(referencedObject, "SimulationSetting")
							//referenced object shouldn't be one of the UserObjects that is associated with the anchor object itself
							&& !allObjectsAssociatedWithAnchor.Contains(referencedObject)
							//If it is currently suppressed, don't include it.
							&& referencedObject.IsSuppressed == false
					)
					);
				}
			}

			return simulationSettings.Select(simulationSetting => simulationSetting.GetDataReference());
		}

		/// <summary>
		/// Works like GetSimulationSettingsUsedBySimulationSettings, but for the
		/// IndependentUntilReferenced kind.
		/// </summary>
		public static IEnumerable<DataReference> GetIndependentUntilReferencedItemsUsedBySimulationSettings(Task task)
		{
			ValidateInputTask(task);

			var independentItems = new List<UserObject>();

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchor = task.Anchor.Bind<UserObject>();

				var allObjectsAssociatedWithAnchor = new HashSet<UserObject>(anchor.GetChildObjects<UserObject>(GetObjectsFlags.Default))
					{
						anchor
					};

				foreach (var associatedObject in allObjectsAssociatedWithAnchor)
				{
					independentItems.AddRange(associatedObject.ObjectReferenceManager.GetUserObjectsReferenced().Where(referencedObject
						=> TypeCategoryManager.IsKind(referencedObject, "IndependentUntilReferenced")
							//referenced object shouldn't be one of the UserObjects that is associated with the anchor object itself
							&& !allObjectsAssociatedWithAnchor.Contains(referencedObject)
							//If it is currently suppressed, don't include it.
							&& referencedObject.IsSuppressed == false
					)
					);
				}
			}

			return independentItems.Select(obj => obj.GetDataReference());
		}


		/// <summary>
		/// Looks in the task's own container, not the anchor's, and uses the first TaskOutput
		/// found. If there is none, it returns an empty sequence. No validation or lock is taken
		/// here.
		/// </summary>
		public static IEnumerable<UserObject> GetOutputObjectsForTask(Task task)
		{
			var taskOutput = task.Container.GetDataObjectsByType<TaskOutput>().FirstOrDefault();
			if (taskOutput == null)
			{
				return Enumerable.Empty<UserObject>();
			}

			return taskOutput.AllOutputObjects;
		}

		public static IEnumerable<DataReference> GetOutputObjectDataReferencesForTask(Task task)
		{
			var taskOutput = task.Container.GetDataObjectsByType<TaskOutput>().FirstOrDefault();
			if (taskOutput == null)
			{
				return Enumerable.Empty<DataReference>();
			}

			return taskOutput.AllOutputObjects.Select(item => item.GetDataReference());
		}

		/// <summary>
		/// Unlike the two queries above, it projects OutputObjectsForGui rather than
		/// AllOutputObjects.
		/// </summary>
		public static IEnumerable<DataReference> GetOutputObjectsToDisplayInGuiForTask(Task task)
		{
			var taskOutput = task.Container.GetDataObjectsByType<TaskOutput>().FirstOrDefault();
			if (taskOutput == null)
			{
				return Enumerable.Empty<DataReference>();
			}

			return taskOutput.OutputObjectsForGui.Select(item => item.GetDataReference());
		}

		/// <summary>
		/// Gets the anchor object and its child objects whose type hierarchy contains the given type.
		/// </summary>
		public static IEnumerable<UserObject> GetAllObjectsAssociatedWithAnchorMatchingType(Task task, string typeString)
		{
			// Because this method is an iterator, validation and the read lock happen only at the
			// first MoveNext. The lock stays held across the yields until enumeration finishes or
			// the enumerator is disposed.
			ValidateInputTask(task);

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchorUserObject = task.Anchor.Bind<UserObject>();
				// Matches any type in the hierarchy, not just the exact type. For example, an
				// object whose hierarchy is [Base, Derived] matches both "Base" and "Derived".
				if (anchorUserObject.TypeSpec.TypeHierarchy.Contains(typeString))
				{
					yield return anchorUserObject;
				}

				foreach (var x in anchorUserObject.GetChildObjects<UserObject>(GetObjectsFlags.Default).Where(x => x.TypeSpec.TypeHierarchy.Contains(typeString)))
				{
					yield return x;
				}
			}
		}

		/// <summary>
		/// Get all objects associated with anchor that are of a specified interface type or are exactly of a specified type.
		/// </summary>
		public static IEnumerable<UserObject> GetAllObjectsAssociatedWithAnchorOfInterfaceOrType<T>(Task task)
		{
			ValidateInputTask(task);

			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				var anchorUserObject = task.Anchor.Bind<UserObject>();
				// T is unconstrained, so this is a plain runtime type test: a class, an interface,
				// or any type the object converts to by reference matches.
				if (anchorUserObject is T)
				{
					yield return anchorUserObject;
				}

				foreach (var x in anchorUserObject.GetChildObjects<UserObject>(GetObjectsFlags.Default).Where(x => x is T))
				{
					yield return x;
				}
			}
		}

		/// <summary>
		/// An extension-method form of GetOutputObjectsForTask with a type-hierarchy filter. Like
		/// that method, it takes no lock and does no validation.
		/// </summary>
		public static IEnumerable<UserObject> GetOutputObjectsForTaskMatchingGivenType(this Task task, string typeString)
		{
			var taskOutput = task.Container.GetDataObjectsByType<TaskOutput>().FirstOrDefault();
			if (taskOutput == null)
			{
				return Enumerable.Empty<UserObject>();
			}

			return taskOutput.AllOutputObjects.Where(item => item.TypeSpec.TypeHierarchy.Contains(typeString));
		}

		public static IEnumerable<DataReference> GetAllEngineeringDataInProject()
		{
			var container = DataContainerHelper.GetASimDataContainer();

			if (container != null)
			{
				// Scans every data object in the container and keeps those of kind
				// EngineeringDatum.
				return container.GetAllDataObjects().Where(item => TypeCategoryManager.IsKind(item, "EngineeringDatum")).Select(item => item.GetDataReference());
			}
			// If no container is found, it returns an empty array rather than null.
			return new DataReference[0];
		}

		/// <summary>
		/// Gathers the engineering data used by every task in the project, then subtracts them from
		/// all the engineering data in the project. Except compares DataReference values and yields
		/// each remaining reference once. For example, if the project holds {E1, E2, E3} and the
		/// tasks use {E2, E2}, the result is {E1, E3}.
		/// </summary>
		public static IEnumerable<DataReference> GetAllEngineeringDataInProjectNotUsedByAnySimulationSettingInAnyTask()
		{
			List<DataReference> engineeringDataUsedInTasks = new List<DataReference>();

			foreach (var task in ProjectQueryLogic.GetAllTasksInProject())
			{
				engineeringDataUsedInTasks.AddRange(GetEngineeringDataUsedBySimulationSettings(task));
			}

			return GetAllEngineeringDataInProject().Except(engineeringDataUsedInTasks);
		}

		/// <summary>
		/// Binds the task only to read its Anchor, then releases that lock. The state scan takes
		/// its own lock on the anchor's container.
		/// </summary>
		public static ValidationState GetValidationState(DataReference taskReference)
		{
			DataReference taskAnchor;

			using (ContainerLockHelper.TakeReadLockIfNecessary(taskReference.Container))
			{
				var task = CurrentContext.AsQueryContext.Project.Bind<Task>(taskReference);
				taskAnchor = task.Anchor;
			}

			return GetWorstValidationState(taskAnchor);
		}

		public static ValidationState GetValidationState(this Task task)
		{
			return GetWorstValidationState(task.Anchor);
		}

		/// <summary>
		/// Starts from UpToDate and replaces the current value whenever StateHelper.IsWorseThan
		/// ranks an item's state as worse. With no worse item, the result stays UpToDate.
		/// </summary>
		private static ValidationState GetWorstValidationState(DataReference taskAnchorObjectReference)
		{
			var currentWorst = ValidationState.UpToDate;

			using (ContainerLockHelper.TakeReadLockIfNecessary(taskAnchorObjectReference.Container))
			{
				var anchorUserObject = taskAnchorObjectReference.Bind<UserObject>();

				var allSimulationSettings = GetSimulationSettingUserObjects(anchorUserObject);
				var allIndependentUntilReferencedItems = GetIndependentUntilReferencedUserObjects(anchorUserObject);


				// The anchor is first in both helper lists. Union returns it once, so its state is
				// checked only once.
				foreach (var dataObject in allSimulationSettings.Union(allIndependentUntilReferencedItems))
				{
					var stateObject = dataObject.GetState();
					if (StateHelper.IsWorseThan(stateObject.ValidationState, currentWorst))
					{
						currentWorst = stateObject.ValidationState;
					}
				}
			}

			return currentWorst;
		}

		public static GeneratedDataState GetGeneratedDataState(DataReference taskReference)
		{
			DataReference taskAnchor;

			using (ContainerLockHelper.TakeReadLockIfNecessary(taskReference.Container))
			{
				var task = CurrentContext.AsQueryContext.Project.Bind<Task>(taskReference);
				taskAnchor = task.Anchor;
			}

			return GetWorstGeneratedDataState(taskAnchor);
		}

		public static GeneratedDataState GetGeneratedDataState(this Task task)
		{
			return GetWorstGeneratedDataState(task.Anchor);
		}

		/// <summary>
		/// Same scan as GetWorstValidationState, but only objects that implement
		/// IProvideGeneratedData contribute. All other objects are skipped.
		/// </summary>
		private static GeneratedDataState GetWorstGeneratedDataState(DataReference taskAnchorObjectReference)
		{
			var currentWorst = GeneratedDataState.UpToDate;

			using (ContainerLockHelper.TakeReadLockIfNecessary(taskAnchorObjectReference.Container))
			{
				var anchorUserObject = taskAnchorObjectReference.Bind<UserObject>();

				var allSimulationSettings = GetSimulationSettingUserObjects(anchorUserObject);
				var allIndependentUntilReferencedItems = GetIndependentUntilReferencedUserObjects(anchorUserObject);


				foreach (var dataObject in allSimulationSettings.Union(allIndependentUntilReferencedItems))
				{
					if (dataObject is IProvideGeneratedData gen)
					{
						if (StateHelper.IsWorseThan(gen.GeneratedDataInfo.GeneratedDataState, currentWorst))
						{
							currentWorst = gen.GeneratedDataInfo.GeneratedDataState;
						}
					}
				}
			}
	
			return currentWorst;
		}

		public static DataReference GetAnchorObject(Task task)
		{
			return task.Anchor;
		}

		public static string GetTaskType(Task task)
		{
			return task.TaskType;
		}

		/// <summary>
		/// Binds the task while the lock is held. TaskType is read after the lock is released.
		/// </summary>
		public static string GetTaskType(DataReference dr)
		{
			Task task;

			using (ContainerLockHelper.TakeReadLockIfNecessary(dr.Container))
			{
				task = dr.Bind<Task>();
			}

			return GetTaskType(task);
		}

		/// <summary>
		/// Neither validates the task nor takes a lock. It passes the anchor as a single-item
		/// selection to ask whether the duplicate-task command is enabled.
		/// </summary>
		public static bool CanDuplicateTask(Task task)
		{
			var singleSelection = task.Anchor.Bind<UserObject>();

			return NonExtensibleOperationValidator
				.IsOperationEnabled(NonExtensibleRequiredDynamicCommand.DuplicateTaskCommandName,
					ListOperations.Create(new[] { singleSelection }));
		}

		/// <summary>
		/// Runs three checks in order: a null task, a null anchor, and an anchor that the current
		/// project does not treat as a UserObject. The null checks come first because the third
		/// check reads task.Anchor.Container.
		/// </summary>
		private static void ValidateInputTask(Task task)
		{
			if (task == null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			if (task.Anchor == null)
			{
				throw new ArgumentException("The anchor object for the task has not been provided.");
			}


			using (ContainerLockHelper.TakeReadLockIfNecessary(task.Anchor.Container))
			{
				if (!CurrentContext.AsQueryContext.Project.Implements<UserObject>(task.Anchor))
				{
					throw new ArgumentException(string.Format(
						"The anchor object for the task is of type {0}, not of type {1}, which is required.", task.Anchor.Type,
						typeof(UserObject).Name));
				}
			}
		}

		/// <summary>
		/// Public, and takes no lock itself. Every caller in this class invokes it inside a read
		/// lock. The anchor is added regardless of its kind.
		/// </summary>
		public static IEnumerable<UserObject> GetSimulationSettingUserObjects(UserObject anchorObject)
		{
			var simulationSettings = new List<UserObject>
				{
					anchorObject
				};
			simulationSettings.AddRange(anchorObject.GetChildObjects<UserObject>(GetObjectsFlags.Default).Where(child => (child.GetKind() == "SimulationSetting")));

			return simulationSettings;
		}

		/// <summary>
		/// Differs from GetSimulationSettingUserObjects only by passing IncludeSuppressed to the
		/// child lookup.
		/// </summary>
		private static IEnumerable<UserObject> GetSimulationSettingUserObjectsIncludingSuppressed(UserObject anchorObject)
		{
			var simulationSettings = new List<UserObject>
				{
					anchorObject
				};
			simulationSettings.AddRange(
				anchorObject.GetChildObjects<UserObject>(GetObjectsFlags.Default | GetObjectsFlags.IncludeSuppressed).Where(child => (child.GetKind() == "SimulationSetting")));
			return simulationSettings;
		}

		/// <summary>
		/// Works like GetSimulationSettingUserObjects, but filters children by the
		/// IndependentUntilReferenced kind.
		/// </summary>
		public static IEnumerable<UserObject> GetIndependentUntilReferencedUserObjects(UserObject anchorObject)
		{
			var independentUntilReferencedItems = new List<UserObject>
			{
				anchorObject
			};
			independentUntilReferencedItems.AddRange(anchorObject.GetChildObjects<UserObject>(GetObjectsFlags.Default)
				.Where(child => (child.GetKind() == "IndependentUntilReferenced")));

			return independentUntilReferencedItems;
		}

		private static IEnumerable<UserObject> GetIndependentUntilReferencedUserObjectsIncludingSuppressed(UserObject anchorObject)
		{
			var independentUntilReferencedItems = new List<UserObject>
			{
				anchorObject
			};
			independentUntilReferencedItems.AddRange(anchorObject.GetChildObjects<UserObject>(GetObjectsFlags.Default | GetObjectsFlags.IncludeSuppressed)
				.Where(child => (child.GetKind() == "IndependentUntilReferenced")));
			return independentUntilReferencedItems;
		}

		/// <summary>
		/// Collects the protected controls that touch the task's input model. For each registered
		/// provider that can supply protected topology for the anchor, it takes that provider's
		/// controls. It keeps only controls that are ILocationClient and have at least one location
		/// set with references into the input model at Item level. If there is no input model, it
		/// returns an empty list.
		/// </summary>
		public static IEnumerable<DataReference> GetTopologyProtectionReferenceSetForTask(Task task)
		{
			var anchorObject = task.Anchor.Bind<UserObject>();
			var drlist = new List<DataReference>();
			var inputModelReference = TaskModelMeshQueryLogic.GetInputModelForTask(task);
			if (inputModelReference == null)
			{
				return drlist;
			}
			var inputModel = inputModelReference.Bind<Model>();
			var providers = ProtectedTopologyRepository.Instance.Items;
			foreach (var provider in providers)
			{
				if ( provider.CanProvideProtectedTopology(anchorObject))
				{
					var uoList = provider.GetProtectedControls(anchorObject);
					foreach (var uo in uoList)
					{
						if ( uo is ILocationClient loc)
						{
							var locationSets = loc.GetLocationSets();
							if (locationSets.Any(locationSet => locationSet.GetReferences(inputModel, RecursionLevel.Item, true).Any()))
							{
								drlist.Add(uo.GetDataReference());
							}
						}
					}
				}
			}
			// The same control can be reported by more than one provider, so Distinct returns each
			// reference once.
			return drlist.Distinct();
		}
	}
}
