// Host stand-in: the application's data model (objects, containers, references, locks), in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melmedex.Core.Concurrency;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;

namespace Melmedex.Core.Concurrency
{
    /// <summary>A plain re-entrant lock; disposing the returned handle releases it.</summary>
    public class ContainerLock
    {
        private readonly object _sync = new object();

        public IDisposable Take()
        {
            Monitor.Enter(_sync);
            return new Releaser(_sync);
        }

        private sealed class Releaser : IDisposable
        {
            private object _sync;

            public Releaser(object sync)
            {
                _sync = sync;
            }

            public void Dispose()
            {
                if (_sync != null)
                    Monitor.Exit(_sync);
                _sync = null;
            }
        }
    }
}

namespace Melmedex.Core.DataModel.ProjectSystem
{
    public class DataContainerReference
    {
        internal DataContainerReference(DataObjectContainer container)
        {
            Container = container;
        }

        public DataObjectContainer Container { get; }

        public string Type => Container.Type;

        internal ContainerLock Lock { get; } = new ContainerLock();

        public IDisposable ReadLock()
        {
            return Lock.Take();
        }
    }
}

namespace Melmedex.Core.DataModel.DataObjects
{
    public class DataObject
    {
        public DataObjectContainer Container { get; internal set; }

        public int Id { get; internal set; }
    }

    public class DataObjectContainer
    {
        private readonly List<DataObject> _objects = new List<DataObject>();
        private int _lastId;

        public DataObjectContainer(string type)
        {
            Type = type;
            ContainerReference = new DataContainerReference(this);
        }

        public string Type { get; }

        public DataContainerReference ContainerReference { get; }

        /// <summary>Adds the object to this container, giving it the container and a new id.</summary>
        public T Add<T>(T dataObject) where T : DataObject
        {
            dataObject.Container = this;
            dataObject.Id = ++_lastId;
            _objects.Add(dataObject);
            return dataObject;
        }

        public IEnumerable<T> GetDataObjectsByType<T>()
        {
            return _objects.OfType<T>().ToList();
        }

        public IEnumerable<DataObject> GetAllDataObjects()
        {
            return _objects.ToList();
        }

        public void DeleteDataObject(DataObject dataObject)
        {
            _objects.Remove(dataObject);
        }

        internal DataObject Find(int id)
        {
            return _objects.FirstOrDefault(o => o.Id == id);
        }
    }

    [Flags]
    public enum GetObjectsFlags
    {
        Default = 0,
        IncludeSuppressed = 1
    }
}

namespace Melmedex.Core.DataModel
{
    /// <summary>A (container, id) pair with value equality.</summary>
    public class DataReference : IEquatable<DataReference>
    {
        public DataReference(DataContainerReference container, int id)
        {
            Container = container;
            Id = id;
        }

        public DataContainerReference Container { get; }

        public int Id { get; }

        public bool IsAlive => Target != null;

        public string Type => Target?.GetType().Name;

        private DataObject Target => Container.Container.Find(Id);

        public T Bind<T>()
        {
            if (TryBind(out T bound))
                return bound;
            throw new InvalidOperationException($"Object {Id} of container {Container.Type} is gone or is not a {typeof(T).Name}.");
        }

        public bool TryBind<T>(out T bound)
        {
            DataObject target = Target;
            bound = target is T typed ? typed : default(T);
            return target is T;
        }

        public bool Equals(DataReference other)
        {
            return other is not null && other.Container == Container && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DataReference);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Container, Id);
        }

        public static bool operator ==(DataReference left, DataReference right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(DataReference left, DataReference right)
        {
            return !(left == right);
        }
    }

    public class DataReferenceSet : IEnumerable<DataReference>
    {
        private readonly List<DataReference> _references;

        public DataReferenceSet(IEnumerable<DataReference> references)
        {
            _references = references.Distinct().ToList();
        }

        public bool Contains(DataReference reference)
        {
            return _references.Contains(reference);
        }

        public IEnumerator<DataReference> GetEnumerator()
        {
            return _references.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
