/// <summary>
/// Break status after each UTF-16 unit; InsideAChar marks a surrogate pair's first half.
/// </summary>
public enum FLineBreakStatus { MustBreak, AllowBreak, NoBreak, InsideAChar }
