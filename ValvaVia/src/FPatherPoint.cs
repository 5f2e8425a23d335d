/*
 * Holds one search node: a grid point, a link to its predecessor, a direction, and a cost plus an
 * estimate. Sorting orders nodes by Cost + Estimate, lowest first. Nodes save and load their
 * fields in a fixed order, with the predecessor stored as a save reference.
 */
using System;

// keeps minimal information about the path since we'll have many FlatPatherPoints
[SaveVersion(0)]
public class FPatherPoint : IComparable, IComparable<FPatherPoint>, ISaveRef
{
	public FPoint2 Point = new FPoint2(0, 0);
	public FPatherPoint PrevPoint;
	public int Direction;
	public float Cost;
	public float Estimate;

    /// <summary>
    /// Resets the node for reuse. Point is invalidated in place instead of being reallocated.
    /// </summary>
    public void Init()
    {
		Point.Invalidate();
		PrevPoint = null;
		Direction = 0;
		Cost = 0;
		Estimate = 0;
    }
    
    public int CompareTo(object obj)
    {
        FPatherPoint otherPt = obj as FPatherPoint;
        if(otherPt == null)
        {
            // Thrown both for null and for objects that are not FPatherPoint.
            throw new ArgumentException("Comparing to non FSimPatherPoint.");
        }
        return CompareTo(otherPt);
    }

	public void SaveInternal(FSavegameWriter writer)
	{
		// Fields are written in this order, and LoadInternal must read them back in the same
		// order.
		writer.Write(this.Point);

		FSaveRef.WriteRef(writer, this.PrevPoint);

		writer.Write(this.Direction);
		writer.Write(this.Cost);
		writer.Write(this.Estimate);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		// The reader must be an FBinReader, or these casts throw InvalidCastException.
		this.Point = ((FBinReader)reader).ReadFPoint2();

		this.PrevPoint = FSaveRef.ReadRef<FPatherPoint>(reader);

		this.Direction = ((FBinReader)reader).ReadInt();
		this.Cost = ((FBinReader)reader).ReadFloat();
		this.Estimate = ((FBinReader)reader).ReadFloat();
	}

	#region IComparable<FSimPatherPoint> members
    public int CompareTo(FPatherPoint otherPt)
    {
        // For example, cost 3 with estimate 4 gives 7, and cost 5 with estimate 1 gives 6, so the
        // second node sorts first. Equal sums, and any NaN sum, return 0.
        float fA = Cost + Estimate;
        float fB = otherPt.Cost + otherPt.Estimate;
        
        if(fA < fB)
        {
            return -1;
        }
        else if(fA > fB)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

	#endregion
}
