/// <summary>
/// Shows a finished guess's score as one label reading fully correct, partly correct and wrong
/// counts. For example, 5 blanks with 2 fully and 1 partly correct reads "2-1-2".
/// </summary>
public class FCipherGuessResult : FNode
{
    protected FLabel mTempLabel;

    public FCipherGuessResult(string name) : base(name)
    {
        this.mTempLabel = new FLabel(name + ".Temp", "DefaultStyle", "", 32f, true, true, false);
        this.mTempLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
        this.mTempLabel.SetParent(this);
    }

    public void LayoutResult(int blanks, int fullyCorrect, int partiallyCorrect)
    {
        this.mTempLabel.ExpandToFill(this, 0f, 0f);
        this.mTempLabel.Text = $"{fullyCorrect}-{partiallyCorrect}-{blanks - fullyCorrect - partiallyCorrect}";
    }
}
