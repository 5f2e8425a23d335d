/*
 * Bundles the four settings a touch-screen keyboard is opened with into one value type, and
 * exposes six preset combinations that the static constructor builds once.
 */
using UnityEngine;

public struct FKeyboardOptions {
    public TouchScreenKeyboardType KeyboardType;
    public bool Secure;
    public bool Multiline;
    public bool Autocorrect;

    /// <summary>
    /// The presets have private setters, so only the static constructor assigns them. Because the
    /// type is a struct, each read returns a copy, and changing its fields leaves the stored preset
    /// as it was.
    /// </summary>
    public static FKeyboardOptions Default { get; private set; }
    public static FKeyboardOptions DefaultNoAutocorrect { get; private set; }
    public static FKeyboardOptions DefaultEmail { get; private set; }
    public static FKeyboardOptions DefaultPassword { get; private set; }
    public static FKeyboardOptions DefaultSocial { get; private set; }
    public static FKeyboardOptions DefaultPhonePad { get; private set; }

    static FKeyboardOptions() {
        // Only this preset turns autocorrect on; each of the other five sets it to false, and none
        // of them is multiline.
        Default = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.Default, Secure = false, Multiline = false, Autocorrect = true };
        DefaultNoAutocorrect = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.Default, Secure = false, Multiline = false, Autocorrect = false };
        DefaultEmail = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.EmailAddress, Secure = false, Multiline = false, Autocorrect = false };
        // The password preset keeps the default keyboard layout and differs from
        // DefaultNoAutocorrect only by Secure being true.
        DefaultPassword = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.Default, Secure = true, Multiline = false, Autocorrect = false };
        DefaultSocial = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.Social, Secure = false, Multiline = false, Autocorrect = false };
        DefaultPhonePad = new FKeyboardOptions() { KeyboardType = TouchScreenKeyboardType.PhonePad, Secure = false, Multiline = false, Autocorrect = false };
    }
}
