// Stand-in for the host server: the HostCoreServer's collection and LINQ helpers.
using System.Collections.Generic;

namespace torneTec.HostCoreServer.Collections
{
    /// <summary>
    /// A list that is only appended to and read in insertion order.
    /// </summary>
    public class SingleLinkedList<T> : LinkedList<T>
    {
        public void Add(T item)
        {
            AddLast(item);
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 value1, T2 value2, T3 value3)
        {
            return new Tuple<T1, T2, T3>(value1, value2, value3);
        }
    }

    public class Tuple<T1, T2, T3>
    {
        public Tuple(T1 value1, T2 value2, T3 value3)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
        }

        public T1 Value1 { get; }

        public T2 Value2 { get; }

        public T3 Value3 { get; }
    }
}

namespace torneTec.HostCoreServer.LINQ
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
