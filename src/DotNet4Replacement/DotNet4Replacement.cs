using System.Collections;
using System.Collections.Generic;

namespace DotNet4Replacement
{
    public delegate TResult Func<TResult>();

    public delegate TResult Func<T, TResult>(T arg);

    public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);

    public delegate void Action();

    public static class Linq
    {
        public static IEnumerable<TResult> Cast<TResult>(this IEnumerable source)
        {
            foreach (object item in source)
                yield return (TResult)item;
        }

        public static List<T> ToList<T>(IEnumerable<T> source)
        {
            return new List<T>(source);
        }

        public static bool Any<T>(IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (T item in source)
                if (predicate(item))
                    return true;
            return false;
        }

        public static bool All<T>(IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (T item in source)
                if (!predicate(item))
                    return false;
            return true;
        }

        public static TAccumulate Aggregate<T, TAccumulate>(IEnumerable<T> source, TAccumulate seed, Func<TAccumulate, T, TAccumulate> func)
        {
            TAccumulate result = seed;
            foreach (T item in source)
                result = func(result, item);
            return result;
        }
    }
}
