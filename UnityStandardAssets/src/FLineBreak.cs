using System.Collections.Generic;

/// <summary>
/// Line breaking by the rules of UAX #14 (the Unicode line breaking algorithm): GetBreaks tells for
/// every character of a text whether a line must break after it, may break after it, may not break
/// after it, or whether it is the first half of a surrogate pair. Quotation marks are classed by the
/// language's own usage where it differs from the default.
/// </summary>
public partial class FLineBreak
{
	/// <summary>
	/// Quotation marks that open or close in the language, keyed by its two-letter code.
	/// </summary>
	protected static readonly Dictionary<string, FLineBreakProperties[]> lb_prop_lang_map = new Dictionary<string, FLineBreakProperties[]>()
	{
		{ "en", new FLineBreakProperties[] {
			new FLineBreakProperties(0x2018, 0x2018, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201D, 0x201D, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
		{ "de", new FLineBreakProperties[] {
			new FLineBreakProperties(0x00AB, 0x00AB, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x00BB, 0x00BB, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x2018, 0x2018, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x2039, 0x2039, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x203A, 0x203A, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
		{ "es", new FLineBreakProperties[] {
			new FLineBreakProperties(0x00AB, 0x00AB, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x00BB, 0x00BB, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x2018, 0x2018, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201D, 0x201D, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x2039, 0x2039, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x203A, 0x203A, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
		{ "fr", new FLineBreakProperties[] {
			new FLineBreakProperties(0x00AB, 0x00AB, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x00BB, 0x00BB, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x2018, 0x2018, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201D, 0x201D, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x2039, 0x2039, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x203A, 0x203A, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
		{ "ru", new FLineBreakProperties[] {
			new FLineBreakProperties(0x00AB, 0x00AB, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x00BB, 0x00BB, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
		{ "zh", new FLineBreakProperties[] {
			new FLineBreakProperties(0x2018, 0x2018, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x2019, 0x2019, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0x201C, 0x201C, FLineBreakClass.LBP_OP),
			new FLineBreakProperties(0x201D, 0x201D, FLineBreakClass.LBP_CL),
			new FLineBreakProperties(0, 0, FLineBreakClass.LBP_Undefined) } },
	};

	/// <summary>
	/// What may happen between a character of the row class and a following one of the column
	/// class, for the classes OP to JT (UAX #14 pair table): DIR_BRK break; IND_BRK break only if
	/// spaces come between; PRH_BRK no break; CMI_BRK (combining mark) no break, the mark taking the
	/// row class, unless spaces come between; CMP_BRK no break even after spaces.
	/// </summary>
	private const BreakAction DIR_BRK = BreakAction.DIR_BRK;
	private const BreakAction IND_BRK = BreakAction.IND_BRK;
	private const BreakAction CMI_BRK = BreakAction.CMI_BRK;
	private const BreakAction CMP_BRK = BreakAction.CMP_BRK;
	private const BreakAction PRH_BRK = BreakAction.PRH_BRK;

	protected static readonly BreakAction[,] baTable = new BreakAction[,]
	{
		{ // OP
			PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			PRH_BRK, PRH_BRK, CMP_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK },
		{ // CL
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // CP
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // QU
			PRH_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK,
			IND_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK },
		{ // GL
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK,
			IND_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK },
		{ // NS
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // EX
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // SY
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // IS
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // PR
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK },
		{ // PO
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // NU
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // AL
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // ID
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // IN
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // HY
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, DIR_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // BA
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, DIR_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // BB
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK,
			IND_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK },
		{ // B2
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK,
			PRH_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // ZW
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK,
			DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // CM
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK },
		{ // WJ
			IND_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK,
			IND_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK },
		{ // H2
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK },
		{ // H3
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK },
		{ // JL
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK },
		{ // JV
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK },
		{ // JT
			DIR_BRK, PRH_BRK, PRH_BRK, IND_BRK, IND_BRK, IND_BRK, PRH_BRK, PRH_BRK, PRH_BRK,
			DIR_BRK, IND_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK, IND_BRK, IND_BRK, DIR_BRK,
			DIR_BRK, PRH_BRK, CMI_BRK, PRH_BRK, DIR_BRK, DIR_BRK, DIR_BRK, DIR_BRK, IND_BRK },
	};

	protected class BreakContext
	{
		public string lang;
		public FLineBreakProperties[] lbpLang;
		// class of the last character that was not a space
		public FLineBreakClass lbcCur;
		// class of the character being looked at
		public FLineBreakClass lbcNew;
		// class of the character before it
		public FLineBreakClass lbcLast;
	}

	/// <summary>
	/// One status per UTF-16 unit of text, for the position after it. The last character always
	/// gets MustBreak. lang is a two-letter language code (or null).
	/// </summary>
	public static FLineBreakStatus[] GetBreaks(string text, string lang)
	{
		if (text == null)
		{
			return new FLineBreakStatus[0];
		}
		FLineBreakStatus[] breaks = new FLineBreakStatus[text.Length];
		if (text.Length == 0)
		{
			return breaks;
		}

		BreakContext ctx = new BreakContext();
		int pos = 0;
		int posLast = -1;
		uint ch = GetNextChar(text, ref pos);
		InitBreakContext(ctx, ch, lang);
		while (true)
		{
			for (++posLast; posLast < pos - 1; ++posLast)
			{
				breaks[posLast] = FLineBreakStatus.InsideAChar;
			}
			if (pos >= text.Length)
			{
				break;
			}
			ch = GetNextChar(text, ref pos);
			breaks[posLast] = ProcessNextChar(ctx, ch);
		}
		breaks[posLast] = FLineBreakStatus.MustBreak;
		return breaks;
	}

	/// <summary>
	/// The code point at pos (joining a surrogate pair), moving pos past it.
	/// </summary>
	protected static uint GetNextChar(string text, ref int pos)
	{
		char c = text[pos++];
		if (char.IsHighSurrogate(c) && pos < text.Length && char.IsLowSurrogate(text[pos]))
		{
			return (uint)char.ConvertToUtf32(c, text[pos++]);
		}
		return c;
	}

	protected static void InitBreakContext(BreakContext ctx, uint ch, string lang)
	{
		ctx.lang = lang;
		ctx.lbpLang = lang != null ? get_lb_prop_lang(lang) : null;
		ctx.lbcLast = FLineBreakClass.LBP_Undefined;
		ctx.lbcNew = FLineBreakClass.LBP_Undefined;
		ctx.lbcCur = resolve_lb_class(get_char_lb_class_lang(ch, ctx.lbpLang), ctx.lang);
		TreatFirstChar(ctx);
	}

	/// <summary>
	/// The first character of a line: a line feed or next-line is a hard break (LB5), a leading
	/// space acts as a word joiner, and a leading combining mark as a letter (LB10).
	/// </summary>
	protected static void TreatFirstChar(BreakContext ctx)
	{
		switch (ctx.lbcCur)
		{
		case FLineBreakClass.LBP_LF:
		case FLineBreakClass.LBP_NL:
			ctx.lbcCur = FLineBreakClass.LBP_BK;
			break;
		case FLineBreakClass.LBP_SP:
			ctx.lbcCur = FLineBreakClass.LBP_WJ;
			break;
		case FLineBreakClass.LBP_CM:
			ctx.lbcCur = FLineBreakClass.LBP_AL;
			break;
		}
	}

	/// <summary>
	/// The rules that need no pair table: hard breaks after BK and CR (LB4, LB5), none before
	/// spaces and line ends (LB6, LB7). Null when the table decides.
	/// </summary>
	protected static FLineBreakStatus? GetResultSimple(BreakContext ctx)
	{
		if (ctx.lbcCur == FLineBreakClass.LBP_BK || (ctx.lbcCur == FLineBreakClass.LBP_CR && ctx.lbcNew != FLineBreakClass.LBP_LF))
		{
			return FLineBreakStatus.MustBreak;
		}
		switch (ctx.lbcNew)
		{
		case FLineBreakClass.LBP_SP:
			return FLineBreakStatus.NoBreak;
		case FLineBreakClass.LBP_BK:
		case FLineBreakClass.LBP_NL:
		case FLineBreakClass.LBP_LF:
			ctx.lbcCur = FLineBreakClass.LBP_BK;
			return FLineBreakStatus.NoBreak;
		case FLineBreakClass.LBP_CR:
			ctx.lbcCur = FLineBreakClass.LBP_CR;
			return FLineBreakStatus.NoBreak;
		}
		return null;
	}

	protected static FLineBreakStatus GetResultLookup(BreakContext ctx)
	{
		// Contingent breaks (LB20) may break on both sides; the pair table does not hold them.
		if (ctx.lbcCur == FLineBreakClass.LBP_CB || ctx.lbcNew == FLineBreakClass.LBP_CB)
		{
			ctx.lbcCur = ctx.lbcNew;
			return FLineBreakStatus.AllowBreak;
		}

		bool afterSpace = ctx.lbcLast == FLineBreakClass.LBP_SP;
		FLineBreakStatus result = FLineBreakStatus.NoBreak;
		switch (baTable[(int)ctx.lbcCur - 1, (int)ctx.lbcNew - 1])
		{
		case BreakAction.DIR_BRK:
			result = FLineBreakStatus.AllowBreak;
			break;
		case BreakAction.IND_BRK:
			result = afterSpace ? FLineBreakStatus.AllowBreak : FLineBreakStatus.NoBreak;
			break;
		case BreakAction.CMI_BRK:
			if (afterSpace)
			{
				// A mark after a space is a letter (LB10).
				result = FLineBreakStatus.AllowBreak;
				ctx.lbcNew = FLineBreakClass.LBP_AL;
			}
			else
			{
				// A mark joins the character before it (LB9).
				result = FLineBreakStatus.NoBreak;
				ctx.lbcNew = ctx.lbcCur;
			}
			break;
		case BreakAction.CMP_BRK:
			result = FLineBreakStatus.NoBreak;
			ctx.lbcNew = afterSpace ? FLineBreakClass.LBP_AL : ctx.lbcCur;
			break;
		case BreakAction.PRH_BRK:
			result = FLineBreakStatus.NoBreak;
			break;
		}
		ctx.lbcCur = ctx.lbcNew;
		return result;
	}

	protected static FLineBreakStatus ProcessNextChar(BreakContext ctx, uint ch)
	{
		ctx.lbcLast = ctx.lbcNew;
		ctx.lbcNew = get_char_lb_class_lang(ch, ctx.lbpLang);
		FLineBreakStatus? simple = GetResultSimple(ctx);
		if (simple == FLineBreakStatus.MustBreak)
		{
			ctx.lbcCur = resolve_lb_class(ctx.lbcNew, ctx.lang);
			TreatFirstChar(ctx);
			return FLineBreakStatus.MustBreak;
		}
		if (simple != null)
		{
			return simple.Value;
		}
		ctx.lbcNew = resolve_lb_class(ctx.lbcNew, ctx.lang);
		return GetResultLookup(ctx);
	}
}
