/** Implements an FNV-1a style 32-bit hash over the characters of a string.
 *  This is not cryptographic by any means, but it serves its purpose of producing a relatively
 *  low-collision hash for arbitrary strings.
 * */
using UnityEngine;
/// <summary>
/// Static helper only; there is no instance state. For example, "a" hashes to 0xE40C292C.
/// </summary>
internal sealed class FNVHash
{
    /** Computes a 32-bit hash for this string, or 0 if the string is null. */
    internal static uint ComputeStringHash(string s)
    {
        // Null maps to 0, but a real string can also hash to 0, so 0 does not prove the input was
        // null.
        if (s == null)
        {
            return 0;
        }
        uint hash = FNVBasis;
        for (int i = 0; i < s.Length; i++)
        {
            // The multiplication overflows; only the low 32 bits are kept.
            hash = (s[i] ^ hash) * FNVPrime;
        }
        return hash;
    }

    /**
     * Use shared base and prime constants to keep numbers consistent.
     */
    private const uint FNVBasis = 2166136261;
    private const uint FNVPrime = 16777619;
}
