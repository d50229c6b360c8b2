// Host stand-in: the study's objects (user objects, tasks, outputs, models, meshes, loads, results, steps).
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataSpecs;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Interfaces;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.Interfaces;
using Melmedex.Study.Core.Objects;
using Melmedex.Study.Core.ReferenceManager.Contracts;
using Melmedex.Study.Core.State;
using Melmedex.Study.Core.TableData;

namespace Melmedex.Study.Core.Objects
{
    public class UserObject : DataObject
    {
        private readonly List<UserObject> _children = new List<UserObject>();
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly ObjectState _state = new ObjectState();
        private UserObject _parent;

        /// <param name="typeString">The object's type.</param>
        /// <param name="baseTypes">The types it derives from, nearest first.</param>
        public UserObject(string typeString, params string[] baseTypes)
        {
            TypeString = typeString;
            TypeSpec = new TypeSpec(new[] { typeString }.Concat(baseTypes));
        }

        public string TypeString { get; }

        public TypeSpec TypeSpec { get; }

        /// <summary>The type category, e.g. "SimulationSetting", "IndependentUntilReferenced" or "EngineeringDatum".</summary>
        public string Kind { get; set; }

        public bool IsSuppressed { get; set; }

        public ObjectReferenceManager ObjectReferenceManager { get; } = new ObjectReferenceManager();

        /// <summary>The execution scope of this object; when null, the parent's.</summary>
        public ExecutionScope ExecutionScope { get; set; }

        public object Proxy { get; set; }

        /// <summary>Adds the child to this object's container, under this object.</summary>
        public T AddChild<T>(T child) where T : UserObject
        {
            Container.Add(child);
            child._parent = this;
            _children.Add(child);
            return child;
        }

        public string GetKind()
        {
            return Kind;
        }

        /// <summary>All descendants of type T; suppressed ones only with IncludeSuppressed.</summary>
        public IEnumerable<T> GetChildObjects<T>(GetObjectsFlags flags)
        {
            return Descendants().Where(o => !o.IsSuppressed || flags.HasFlag(GetObjectsFlags.IncludeSuppressed)).OfType<T>().ToList();
        }

        private IEnumerable<UserObject> Descendants()
        {
            return _children.SelectMany(child => new[] { child }.Concat(child.Descendants()));
        }

        public ObjectState GetState()
        {
            return _state;
        }

        public bool HasProperty(string name)
        {
            return _properties.ContainsKey(name);
        }

        public object GetProperty(string name)
        {
            return _properties.TryGetValue(name, out object value) ? value : null;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public ExecutionScope GetExecutionScope()
        {
            return ExecutionScope ?? _parent?.GetExecutionScope();
        }

        public object GetProxy()
        {
            return Proxy;
        }

        /// <summary>False for an object held in no container.</summary>
        public bool TryGetDataReference(ref DataReference reference)
        {
            if (Container == null)
                return false;
            reference = this.GetDataReference();
            return true;
        }

        public UserObject GetParentForCurrentPath()
        {
            return _parent;
        }
    }

    public class ObjectState
    {
        public ValidationState ValidationState { get; set; }
    }
}

namespace Melmedex.Study.Core.ReferenceManager.Contracts
{
    public class ObjectReferenceManager
    {
        private readonly List<UserObject> _referenced = new List<UserObject>();

        public void Add(UserObject referenced)
        {
            _referenced.Add(referenced);
        }

        public IEnumerable<UserObject> GetUserObjectsReferenced()
        {
            return _referenced.ToList();
        }
    }
}

namespace Melmedex.Study.Core.Common
{
    public class Task : DataObject
    {
        private readonly List<List<DataReference>> _predecessorGroups = new List<List<DataReference>>();

        public Task(string taskType, DataReference anchor)
        {
            TaskType = taskType;
            Anchor = anchor;
        }

        public string TaskType { get; }

        public DataReference Anchor { get; }

        public List<string> PropertyTypes { get; } = new List<string>();

        /// <summary>Adds a group after the existing ones: earlier groups have the higher connection priority.</summary>
        public void AddPredecessorGroup(params DataReference[] predecessors)
        {
            _predecessorGroups.Add(predecessors.ToList());
        }

        public IEnumerable<IEnumerable<DataReference>> PredecessorGroups => _predecessorGroups;

        public IEnumerable<DataReference> Predecessors => _predecessorGroups.SelectMany(group => group).ToList();

        public IEnumerable<IEnumerable<Task>> PredecessorGroupsAsTasks =>
            _predecessorGroups.Select(group => group.Select(reference => reference.Bind<Task>()).ToList()).ToList();
    }

    public class TaskOutput : DataObject
    {
        private readonly List<UserObject> _all = new List<UserObject>();
        private readonly List<UserObject> _forGui = new List<UserObject>();

        /// <summary>Adds the output object to this output's container.</summary>
        public T Add<T>(T output, bool showInGui = true) where T : UserObject
        {
            Container.Add(output);
            _all.Add(output);
            if (showInGui)
                _forGui.Add(output);
            return output;
        }

        public IEnumerable<UserObject> AllOutputObjects => _all;

        public IEnumerable<UserObject> OutputObjectsForGui => _forGui;
    }

    public class SolverSettings
    {
        public bool SupportsSimulationSteps { get; set; }

        public static bool IsSimulationStepsSupported(SolverSettings solverSettings)
        {
            return solverSettings != null && solverSettings.SupportsSimulationSteps;
        }
    }

    /// <summary>A load: a setting whose value can be factored over simulation steps.</summary>
    public class Load : UserObject, ISupportSimulationStep
    {
        private readonly SimulationStepExtension _extension = new SimulationStepExtension();

        public Load(string typeString) : base(typeString, "Load")
        {
        }

        public SimulationStepExtension GetSimulationStepExtension()
        {
            return _extension;
        }
    }
}

namespace Melmedex.Study.Core.Common.Interfaces
{
    public interface ISupportSimulationStep
    {
        SimulationStepExtension GetSimulationStepExtension();
    }

    public class SimulationStepExtension
    {
        public bool IsFactored { get; set; }
    }

    public interface IProvideGeneratedData
    {
        GeneratedDataInfo GeneratedDataInfo { get; }
    }

    public class GeneratedDataInfo
    {
        public GeneratedDataState GeneratedDataState { get; set; }
    }
}

namespace Melmedex.Study.Core.Interfaces
{
    /// <summary>An object whose results are evaluated by the post provider.</summary>
    public interface IEvaluatable
    {
    }
}

namespace Melmedex.Study.Core.Common.Post
{
    public class PostProvider : TabularDataSource
    {
    }

    public class Result : UserObject, IEvaluatable
    {
        public Result(string typeString) : base(typeString, "Result")
        {
        }
    }
}

namespace Melmedex.Study.Core.Common.SimulationStep
{
    public class SolutionStep
    {
        private readonly Dictionary<UserObject, double> _factors = new Dictionary<UserObject, double>();
        private readonly HashSet<UserObject> _locked = new HashSet<UserObject>();

        public static IEnumerable<SolutionStep> GetSolutionStepsOrdered(ExecutionScope scope)
        {
            return scope.Steps;
        }

        /// <summary>Makes the object active in this step with the given factor.</summary>
        public void Activate(UserObject userObject, double factor, bool locked = false)
        {
            _factors[userObject] = factor;
            if (locked)
                _locked.Add(userObject);
        }

        public bool IsObjectActiveForStep(UserObject userObject, bool includeParents)
        {
            return _factors.ContainsKey(userObject);
        }

        public bool IsObjectLocked(UserObject userObject)
        {
            return _locked.Contains(userObject);
        }

        public double GetFactorForStep(UserObject userObject)
        {
            return _factors.TryGetValue(userObject, out double factor) ? factor : 0.0;
        }
    }
}

namespace Melmedex.Study.Core.Common.Geometry
{
    public class Model : UserObject
    {
        public Model() : base("Model")
        {
        }
    }

    public interface ILocationClient
    {
        IEnumerable<LocationSet> GetLocationSets();
    }

    public enum RecursionLevel
    {
        Item
    }

    public class LocationSet
    {
        private readonly List<DataReference> _references;

        public LocationSet(params DataReference[] references)
        {
            _references = references.ToList();
        }

        /// <summary>The references to the model or to objects under it.</summary>
        public IEnumerable<DataReference> GetReferences(Model model, RecursionLevel recursionLevel, bool includeSuppressed)
        {
            return _references.Where(reference => reference.TryBind(out UserObject item) && IsInModel(item, model));
        }

        private static bool IsInModel(UserObject item, Model model)
        {
            return item != null && (item == model || IsInModel(item.GetParentForCurrentPath(), model));
        }
    }
}

namespace Melmedex.Study.Core.Common.Meshing
{
    public class Mesh : UserObject, IProvideGeneratedData
    {
        public Mesh() : base("Mesh")
        {
        }

        public GeneratedDataInfo GeneratedDataInfo { get; } = new GeneratedDataInfo();
    }

    /// <summary>A mesh control scoped to geometry through location sets.</summary>
    public class MeshControl : UserObject, ILocationClient
    {
        public MeshControl(string typeString) : base(typeString, "MeshControl")
        {
        }

        public List<LocationSet> LocationSets { get; } = new List<LocationSet>();

        public IEnumerable<LocationSet> GetLocationSets()
        {
            return LocationSets;
        }
    }

    public class ProtectedTopologyRepository
    {
        public static ProtectedTopologyRepository Instance { get; } = new ProtectedTopologyRepository();

        public List<ProtectedTopologyProvider> Items { get; } = new List<ProtectedTopologyProvider>();
    }

    /// <summary>Provides the controls under anchors of one type as their protected controls.</summary>
    public class ProtectedTopologyProvider
    {
        private readonly string _anchorType;

        public ProtectedTopologyProvider(string anchorType)
        {
            _anchorType = anchorType;
        }

        public bool CanProvideProtectedTopology(UserObject anchor)
        {
            return anchor.TypeSpec.TypeHierarchy.Contains(_anchorType);
        }

        public IEnumerable<UserObject> GetProtectedControls(UserObject anchor)
        {
            return anchor.GetChildObjects<UserObject>(GetObjectsFlags.Default);
        }
    }
}
