/*
 * Provides small mutable tuple classes with value equality, plus a non-generic FTuple.Create that
 * infers type arguments from its parameters. Equality and hashing compare items with each type's
 * default equality comparer, so these tuples work as dictionary and set keys. ToString joins the
 * items through a composite format string, with commas by default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

    // Helper so we can call some tuple methods without specifying generic type parameters
    public static class FTuple
    {
        public static FTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new FTuple<T1, T2>(item1, item2);
        }

        public static FTuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
        {
            return new FTuple<T1, T2, T3>(item1, item2, item3);
        }

        public static FTuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            return new FTuple<T1, T2, T3, T4>(item1, item2, item3, item4);
        }

        public static FTuple<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            return new FTuple<T1, T2, T3, T4, T5>(item1, item2, item3, item4, item5);
        }
    }

    /// <summary>
    /// Items are settable. Changing one while the tuple is a key in a dictionary or set changes its
    /// hash, and the entry can then no longer be found.
    /// </summary>
    public class FTuple<T1, T2> : IFormattable
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public FTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Cached once per closed generic type. EqualityComparer&lt;T&gt;.Default uses
        /// IEquatable&lt;T&gt; when the item type provides it, and it treats two null items as
        /// equal.
        /// </summary>
        private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
        private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;

        public override int GetHashCode()
        {
            // Combines as hash1 * 33 XOR hash2, since (h << 5) + h equals 33h. For example, item
            // hashes 1 and 2 give 33 ^ 2 = 35. Overflow wraps in the default unchecked context.
            int hashcode = Item1Comparer.GetHashCode(Item1);
            hashcode = (hashcode << 5) + hashcode ^ Item2Comparer.GetHashCode(Item2);

            return hashcode;
        }

        public override bool Equals(object obj)
        {
            // The as cast accepts only tuples with the same type arguments or a class derived from
            // them. A FTuple<int, int> therefore never equals a FTuple<long, long> holding the
            // same numbers.
            var other = obj as FTuple<T1, T2>;
            return other != null &&
                   Item1Comparer.Equals(Item1, other.Item1) &&
                   Item2Comparer.Equals(Item2, other.Item2);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// format is a composite format string over the items, not a per-item specifier. Null gives
        /// "{0},{1}", so (3, "a") prints "3,a", while "{1}/{0}" prints "a/3".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return String.Format(formatProvider, format ?? "{0},{1}", Item1, Item2);
        }
    }

    public class FTuple<T1, T2, T3>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }

        public FTuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
        private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;
        private static readonly IEqualityComparer<T3> Item3Comparer = EqualityComparer<T3>.Default;

        public override int GetHashCode()
        {
            int hashcode = Item1Comparer.GetHashCode(Item1);
            // The same multiply-by-33-and-XOR step is applied once for each further item.
            hashcode = (hashcode << 5) + hashcode ^ Item2Comparer.GetHashCode(Item2);
            hashcode = (hashcode << 5) + hashcode ^ Item3Comparer.GetHashCode(Item3);

            return hashcode;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FTuple<T1, T2, T3>;
            // Items are compared in order, and the && chain stops at the first mismatch.
            return other != null &&
                   Item1Comparer.Equals(Item1, other.Item1) &&
                   Item2Comparer.Equals(Item2, other.Item2) &&
                   Item3Comparer.Equals(Item3, other.Item3);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same composite-format rule as the two-item tuple. This class does not declare
        /// IFormattable, so String.Format calls its parameterless ToString instead.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return String.Format(formatProvider, format ?? "{0},{1},{2}", Item1, Item2, Item3);
        }
    }

    public class FTuple<T1, T2, T3, T4>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
        public T4 Item4 { get; set; }

        public FTuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
        private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;
        private static readonly IEqualityComparer<T3> Item3Comparer = EqualityComparer<T3>.Default;
        private static readonly IEqualityComparer<T4> Item4Comparer = EqualityComparer<T4>.Default;

        public override int GetHashCode()
        {
            int hashcode = Item1Comparer.GetHashCode(Item1);
            hashcode = (hashcode << 5) + hashcode ^ Item2Comparer.GetHashCode(Item2);
            hashcode = (hashcode << 5) + hashcode ^ Item3Comparer.GetHashCode(Item3);
            // The fourth item folds in last, so swapping two items of equal type usually changes
            // the hash.
            hashcode = (hashcode << 5) + hashcode ^ Item4Comparer.GetHashCode(Item4);

            return hashcode;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FTuple<T1, T2, T3, T4>;
            return other != null &&
                   Item1Comparer.Equals(Item1, other.Item1) &&
                   Item2Comparer.Equals(Item2, other.Item2) &&
                   Item3Comparer.Equals(Item3, other.Item3) &&
                   Item4Comparer.Equals(Item4, other.Item4);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // With a null format the four items are joined as "{0},{1},{2},{3}" in the current
            // culture.
            return String.Format(formatProvider, format ?? "{0},{1},{2},{3}", Item1, Item2, Item3, Item4);
        }
    }
