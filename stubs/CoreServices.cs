// Host stand-in: the application's contexts, messages, specs, expressions, units and collection helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Units;

namespace Melmedex.Core.Commands
{
    public static class CurrentContext
    {
        public static IQueryContext AsQueryContext { get; } = new QueryContext();

        public static WriteContext AsWriteContext { get; } = new WriteContext();

        private sealed class QueryContext : IQueryContext
        {
            public ProjectAccess Project { get; } = new ProjectAccess();
        }
    }

    public interface IQueryContext
    {
        ProjectAccess Project { get; }
    }

    /// <summary>Reads the project's objects through their references.</summary>
    public class ProjectAccess
    {
        public T Bind<T>(DataReference reference)
        {
            return reference.Bind<T>();
        }

        public bool Implements<T>(DataReference reference)
        {
            return reference.TryBind(out T _);
        }
    }

    public class WriteContext
    {
        public IDisposable ContainerWriteLock(DataContainerReference container)
        {
            return container.Lock.Take();
        }
    }

    public class UserReadableFailureException : Exception
    {
        public UserReadableFailureException(string message) : base(message)
        {
        }
    }
}

namespace Melmedex.Core.Locale
{
    public static class Message
    {
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}

namespace Melmedex.Core.DataSpecs
{
    public class SpecExtensionAttribute : Attribute
    {
    }

    public class TypeSpec
    {
        private readonly Dictionary<string, MemberSpec> _members = new Dictionary<string, MemberSpec>();

        public TypeSpec(IEnumerable<string> typeHierarchy)
        {
            TypeHierarchy = typeHierarchy.ToList();
        }

        /// <summary>The type itself, then the types it derives from.</summary>
        public IEnumerable<string> TypeHierarchy { get; }

        public MemberSpec AddMember(string name, params SpecExtensionAttribute[] extensionAttributes)
        {
            return _members[name] = new MemberSpec(extensionAttributes);
        }

        public MemberSpec GetMember(string name)
        {
            return _members.TryGetValue(name, out MemberSpec member) ? member : null;
        }
    }

    public class MemberSpec
    {
        private readonly List<SpecExtensionAttribute> _extensionAttributes;

        public MemberSpec(IEnumerable<SpecExtensionAttribute> extensionAttributes)
        {
            _extensionAttributes = extensionAttributes.ToList();
        }

        public IEnumerable<T> GetExtensionAttributes<T>()
        {
            return _extensionAttributes.OfType<T>();
        }
    }
}

namespace Melmedex.Core.Expressions
{
    public class ExpressionCore
    {
        public ExpressionCore(Quantity value, bool hasError = false)
        {
            Value = value;
            HasError = hasError;
        }

        public bool HasError { get; }

        public bool HasValue => Value != null;

        public object Value { get; }

        public string QuantityName => HasValue ? UnitsManager.GetQuantityNamesForUnit(((Quantity)Value).Unit).FirstOrDefault() : null;
    }
}

namespace Melmedex.Core.Units
{
    public class Quantity
    {
        public Quantity(double value, string unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public string Unit { get; }

        /// <summary>Multiplies the values; a unitless factor keeps the other side's unit.</summary>
        public static Quantity operator *(Quantity left, Quantity right)
        {
            string unit = right.Unit == "" ? left.Unit : left.Unit == "" ? right.Unit : left.Unit + "*" + right.Unit;
            return new Quantity(left.Value * right.Value, unit);
        }
    }

    public static class UnitsManager
    {
        // unit -> the quantity it measures and its factor to that quantity's base unit
        private static readonly Dictionary<string, (string Quantity, double ToBase)> Units = new Dictionary<string, (string, double)>
        {
            [""] = ("Dimensionless", 1.0),
            ["N"] = ("Force", 1.0),
            ["kN"] = ("Force", 1000.0),
            ["m"] = ("Length", 1.0),
            ["mm"] = ("Length", 0.001),
        };

        private static readonly Dictionary<string, string> UserUnits = new Dictionary<string, string>
        {
            ["Dimensionless"] = "",
            ["Force"] = "N",
            ["Length"] = "m",
        };

        public static string GetUserUnitForQuantity(string quantityName)
        {
            return UserUnits[quantityName];
        }

        public static IEnumerable<string> GetQuantityNamesForUnit(string unit)
        {
            return Units.Where(entry => entry.Key == unit).Select(entry => entry.Value.Quantity);
        }

        /// <summary>The quantity in its quantity's user unit; a unit outside the table is kept.</summary>
        internal static Quantity ToUserUnit(Quantity quantity)
        {
            if (!Units.TryGetValue(quantity.Unit, out var from))
                return quantity;
            string userUnit = UserUnits[from.Quantity];
            return new Quantity(quantity.Value * from.ToBase / Units[userUnit].ToBase, userUnit);
        }
    }
}

namespace Melmedex.Utilities
{
    public static class ListOperations
    {
        public static List<T> Create<T>(params T[] items)
        {
            return new List<T>(items);
        }
    }
}

namespace Melmedex.Utilities.Collections
{
    /// <summary>Keeps each item once, in the order first added.</summary>
    public class Set<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            if (!_items.Contains(item))
                _items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
