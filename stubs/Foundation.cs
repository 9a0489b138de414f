// Stand-in for the host server: the torneTec Common.Foundation types the server is built on.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.FundamentalTypes
{
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }

    public static class Tuple
    {
        public static Pair<T1, T2> GetPair<T1, T2>(T1 first, T2 second)
        {
            return new Pair<T1, T2>(first, second);
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public interface Functor<TIn, TOut>
    {
        TOut Apply(TIn value);
    }

    public interface ISteerer
    {
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    public class SimpleFunction<TIn, TOut> : Functor<TIn, TOut>
    {
        private readonly Func<TIn, TOut> function;

        public SimpleFunction(Func<TIn, TOut> function)
        {
            this.function = function;
        }

        public TOut Apply(TIn value)
        {
            return function(value);
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// A mapping that is read both ways; keys without a mapping go through the default function.
    /// </summary>
    public class ExtendedDictionaryBiDir<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> mapping = new Dictionary<TKey, TValue>();

        public Functor<TKey, TValue> DefaultFunction { get; set; }

        public void Set(TKey key, TValue value)
        {
            mapping[key] = value;
        }

        public TValue Apply(TKey key)
        {
            TValue value;
            return mapping.TryGetValue(key, out value) ? value : DefaultFunction.Apply(key);
        }

        public IEnumerable<TKey> Reverse(TValue value)
        {
            return mapping.Where(pair => EqualityComparer<TValue>.Default.Equals(pair.Value, value)).Select(pair => pair.Key);
        }
    }
}
