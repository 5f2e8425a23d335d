/*
 * Holds the variants of one named experiment and picks one of them at random, in proportion to
 * each variant's weight. AddVariant accepts only variants whose experiment name matches this
 * experiment, and it replaces any earlier variant with the same variant name, so variant names
 * stay unique in the list. GetWeightedRandomVariant draws a number up to the sum from
 * GetTotalWeight, then walks the list, subtracting weights until the draw falls inside one
 * variant's share.
 */
using System.Collections.Generic;

namespace ValvaVia
{
    public class FExperiment
    {
        protected string mExperimentName;
        protected List<FExperimentVariant> mVariants;

        public string ExperimentName { get { return mExperimentName; } }

        public FExperiment (string name)
        {
            mExperimentName = name;
            mVariants = new List<FExperimentVariant>();
        }

        public void AddVariant (FExperimentVariant variant)
        {
            if (variant == null) return;
            // Null variants and variants naming another experiment are dropped silently, with no
            // error.
            if (variant.ExperimentName != this.mExperimentName) return;

            // Remove variants with matching name.
            mVariants.RemoveAll(
                (v) =>
                {
                    return v.VariantName == variant.VariantName;
                }
            );

            mVariants.Add(variant);
        }

        public FExperimentVariant FindVariantByName (string variantName)
        {
            for ( int i = 0; i < mVariants.Count; i++ )
            {
                if ( mVariants[i].VariantName == variantName )
                {
                    return mVariants[i];
                }
            }

            return null;
        }

        public uint GetTotalWeight()
        {
            uint totalWeight = 0;
            for ( int i = 0; i < mVariants.Count; i++ )
            {
                totalWeight += mVariants[i].VariantWeight;
            }
            return totalWeight;
        }

        public FExperimentVariant GetWeightedRandomVariant ()
        {
            uint totalWeight = GetTotalWeight();
            if ( totalWeight >= 1 )
            {
                // Example: weights 2, 0, 3 give a total of 5, and a draw of 4 passes the first
                // variant (4 > 2, leaving 2), skips the zero-weight one, and picks the third (3 >=
                // 2).
                uint weightedRandom = FRandom.Generic.RangeUInt(1,totalWeight);
                for ( int i = 0; i < mVariants.Count; i++ )
                {
                    if ( mVariants[i].VariantWeight == 0 ) continue;

                    if ( mVariants[i].VariantWeight >= weightedRandom )
                    {
                        return mVariants[i];
                    }

                    weightedRandom -= mVariants[i].VariantWeight;
                }
            }
            
            // Reached when the list is empty or every weight is zero.
            return null;
        }
    }
}
