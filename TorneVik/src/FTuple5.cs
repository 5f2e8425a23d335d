/*
 * Holds five settable items and gives them value equality. Equals compares the items pairwise and
 * GetHashCode combines their hashes, both through the same per-type default comparers, so equal
 * tuples hash alike. Changing an item after the tuple is used as a dictionary key changes its
 * hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

    // Five-item form of FTuple, made by FTuple.Create with five items
    public class FTuple<T1, T2, T3, T4, T5>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
        public T4 Item4 { get; set; }
        public T5 Item5 { get; set; }

        public FTuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
        }

        /// <summary>
        /// Each comparer is built once per set of type arguments. The default comparer uses
        /// IEquatable&lt;T&gt; when the type has it, and it accepts null items.
        /// </summary>
        private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
        private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;
        private static readonly IEqualityComparer<T3> Item3Comparer = EqualityComparer<T3>.Default;
        private static readonly IEqualityComparer<T4> Item4Comparer = EqualityComparer<T4>.Default;
        private static readonly IEqualityComparer<T5> Item5Comparer = EqualityComparer<T5>.Default;

        public override int GetHashCode()
        {
            int hashcode = Item1Comparer.GetHashCode(Item1);
            // Because + binds tighter than ^, each step computes hash * 33 XOR the next item's
            // hash. For example, 1 and then 2 gives 33 ^ 2 = 35. Overflow wraps in the default
            // unchecked context.
            hashcode = (hashcode << 5) + hashcode ^ Item2Comparer.GetHashCode(Item2);
            hashcode = (hashcode << 5) + hashcode ^ Item3Comparer.GetHashCode(Item3);
            hashcode = (hashcode << 5) + hashcode ^ Item4Comparer.GetHashCode(Item4);
            hashcode = (hashcode << 5) + hashcode ^ Item5Comparer.GetHashCode(Item5);

            return hashcode;
        }

        public override bool Equals(object obj)
        {
            // A tuple with other type arguments, or any other object, casts to null, so the result
            // is false.
            var other = obj as FTuple<T1, T2, T3, T4, T5>;
            return other != null &&
                   Item1Comparer.Equals(Item1, other.Item1) &&
                   Item2Comparer.Equals(Item2, other.Item2) &&
                   Item3Comparer.Equals(Item3, other.Item3) &&
                   Item4Comparer.Equals(Item4, other.Item4) &&
                   Item5Comparer.Equals(Item5, other.Item5);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // With items 1 to 5 and no format, the result is "1,2,3,4,5".
            return String.Format(formatProvider, format ?? "{0},{1},{2},{3},{4}", Item1, Item2, Item3, Item4, Item5);
        }
    }
