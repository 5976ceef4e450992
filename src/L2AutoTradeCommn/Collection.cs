/*
 * Small LINQ-style helpers that walk the input once, in order, and return a new List or Dictionary
 * without changing the input. Callers pass Predicates or MapFunc and MapFunc2 delegates to filter
 * and map.
 */
using System;
using System.Collections.Generic;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Functional-programming-like function apply, for C#
    /// </summary>
    public static class Collection
    {
        /// <summary>
        /// try to find a single matching element
        /// add overload for non-generic collections.
        /// </summary>
        public static TCol Find<TCol>(System.Collections.IEnumerable col, Predicate<TCol> predicate)
        {
            // Each element is cast to TCol, so an element of another type throws
            // InvalidCastException; with no match the result is default(TCol), which cannot be
            // told apart from a matching null or zero.
            foreach (TCol e in col)
            {
                if (predicate(e))
                {
                    return e;
                }
            }
            return default(TCol);
        }

        public static List<TCol> FindAll<TCol>(IEnumerable<TCol> col, Predicate<TCol> predicate)
        {
            var ret = new List<TCol>();
            foreach (TCol e in col)
            {
                if (predicate(e))
                {
                    ret.Add(e);
                }
            }
            return ret;
        }

        public static TCol Max<TCol>(IEnumerable<TCol> col)
            where TCol : IComparable<TCol>
        {
            using (IEnumerator<TCol> en = col.GetEnumerator())
            {
                TCol max;
                // An empty collection throws rather than returning a default value.
                if (en.MoveNext())
                {
                    max = en.Current;
                }
                else
                {
                    throw new InvalidOperationException("The collection is empty");
                }
                while (en.MoveNext())
                {
                    TCol cur = en.Current;
                    // Strict greater-than keeps the first of equal maxima: [3, 7, 7, 2] returns
                    // the first 7.
                    if (cur.CompareTo(max) > 0)
                    {
                        max = cur;
                    }
                }
                return max;
            }
        }

        public static List<T> Reverse<T>(IEnumerable<T> coll)
        {
            // Reverses a copy, so the input keeps its original order.
            var ret = new List<T>(coll);
            ret.Reverse();
            return ret;
        }

        /// <returns>in coll1, coll2 order</returns>
        public static List<T> Concat<T>(IEnumerable<T> coll1, IEnumerable<T> coll2)
        {
            var ret = new List<T>(coll1);
            ret.AddRange(coll2);
            return ret;
        }

        public static List<T> TrimStart<T>(IEnumerable<T> coll, int maxElems)
        {
            // Keeps the last maxElems items: [1, 2, 3, 4, 5] with 2 gives [4, 5], and with 0 gives
            // an empty list; a list no longer than maxElems comes back whole.
            if (maxElems < 0) throw new ArgumentException("maxElems is not non-negative");
            var ret = new List<T>(coll);
            if (ret.Count > maxElems)
            {
                ret.RemoveRange(0, ret.Count - maxElems);
            }
            return ret;
        }

        public static List<TRet> Map<TCol, TRet>(IEnumerable<TCol> coll, MapFunc<TCol, TRet> mapf)
        {
            var ret = new List<TRet>();
            foreach (TCol item in coll)
            {
                ret.Add(mapf(item));
            }
            return ret;
        }

        public static List<TRet> MapFilter<TCol, TRet>(IEnumerable<TCol> coll, Predicate<TCol> predicate,
                                                       MapFunc<TCol, TRet> mapf)
        {
            var ret = new List<TRet>();
            foreach (TCol item in coll)
            {
                // The predicate runs first, so mapf is only called on elements that pass it.
                if (predicate(item))
                {
                    ret.Add(mapf(item));
                }
            }
            return ret;
        }

        /// <summary>
        /// The 2ndfunction argument (with parameter int) is the index of current argument, important when some item has to be left behind
        /// </summary>
        public static List<TRet> MapIndexed<TCol, TRet>(IEnumerable<TCol> coll, MapFunc2<TCol, int, TRet> mapf)
        {
            var ret = new List<TRet>();
            // The index is zero-based and counts every element, since nothing is filtered.
            int idx = 0;
            foreach (TCol item in coll)
            {
                ret.Add(mapf(item, idx));
                ++idx;
            }
            return ret;
        }

        public static Int32 Count(System.Collections.IEnumerable col)
        {
            Int32 cnt = 0;
            // Enumerates the whole sequence, so the cost is linear even for collections that
            // already know their size.
            foreach (Object unused in col)
            {
                ++cnt;
            }
            return cnt;
        }

        /// <summary>
        /// Pairs elements by position. Unequal lengths throw only when the shorter one runs out,
        /// after the common prefix has been mapped: [1, 2] with [a, b, c] maps two pairs, then
        /// throws on the third step.
        /// </summary>
        public static List<TRet> Map<TCol1, TCol2, TRet>(IEnumerable<TCol1> col1, IEnumerable<TCol2> col2, MapFunc2<TCol1, TCol2, TRet> mapf)
        {
            var en1 = col1.GetEnumerator();
            var en2 = col2.GetEnumerator();
            var ret = new List<TRet>();
            try
            {
                while (true)
                {
                    Boolean nv1 = en1.MoveNext();
                    Boolean nv2 = en2.MoveNext();
                    if (nv1 ^ nv2)
                    {
                        throw new InvalidOperationException("The collections have unequal lengths");
                    }
                    // The xor check has ruled out only one enumerator being done, so this break
                    // means both are finished.
                    if (!nv1 || !nv2) break;
                    ret.Add(mapf(en1.Current, en2.Current));
                }
            }
            finally
            {
                // Both enumerators are disposed even when mapf or the length check throws.
                en1.Dispose();
                en2.Dispose();
            }
            return ret;
        }

        public static Dictionary<TKey, TVal> ToDictionary<TKey, TVal>(IEnumerable<KeyValuePair<TKey, TVal>> col)
        {
            var ret = new Dictionary<TKey, TVal>();
            foreach (var pair in col)
            {
                // Add throws ArgumentException on a duplicate key instead of overwriting it.
                ret.Add(pair.Key, pair.Value);
            }
            return ret;
        }
    }

    /// <summary>
    /// Delegate type needed because C# doesn't allow anonymous function in generic
    /// </summary>
    public delegate TRet MapFunc<TCol, out TRet>(TCol input1);

    /// <summary>
    /// Two-argument counterpart of MapFunc, used by MapIndexed with the element index and by the
    /// pairwise Map.
    /// </summary>
    public delegate TRet MapFunc2<TCol1, TCol2, out TRet>(TCol1 input1, TCol2 input2);
}
