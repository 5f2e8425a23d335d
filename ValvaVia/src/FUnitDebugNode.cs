/*
 * Shows a debug label over one unit with its ID and proto name, attached to the world's render
 * stage. Refresh rewrites the text and moves the node to the screen projection of a point 1.5
 * units above the unit. The position is recomputed only there, so Refresh has to run again after
 * the unit or camera moves.
 */
using UnityEngine;

public class FUnitDebugNode : FNode
{
    protected FLabel mNameLabel;
    protected FUnit mUnit;

    public FUnitDebugNode (FUnit unit) : base("DebugUnit" + unit.ID)
    {
        mUnit = unit;

        mNameLabel = new FLabel(Name + ".Name", "FixedWidthStroke", "", 20, true, true);
        mNameLabel.SetParent(this);
        mNameLabel.UsesMarkup = false;

        SetParent(FApp.World.RenderStage);
    }

    public void Layout ()
    {
        this.DockInside(Parent, InnerDock.Center, 300, 30);
        mNameLabel.ExpandToFill(this);
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        string protoName;
        if (mUnit.ProtoUnit == null)
        {
            protoName = "<null>";
        }
        else
        {
            protoName = mUnit.ProtoUnit.Name;
        }
        mNameLabel.Text = mUnit.ID + " (" + protoName + ")";

        Vector3 screenPos = FApp.World.GetScreenPosition(mUnit.SimPosition + 1.5f * Vector3.up);
        Position = new Vector2(screenPos.x, screenPos.y);
    }
}
