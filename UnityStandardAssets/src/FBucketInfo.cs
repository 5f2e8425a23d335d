/*
 * Turns a float into a range label using a sorted list of thresholds. LoadXml fills the list from
 * single Threshold elements and from Start/End/Increment series, then sorts it. Bucket asks
 * IndexOfFirstAbove which gap the value falls into and formats the neighbouring thresholds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;


public class FBucketInfo
{
	public List<float> Thresholds = new List<float>();

	public bool LoadXml (XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (element != null)
                {
                    if (element.Name == "Threshold")
                    {
                        float val;
                        // Invariant culture makes "1.5" parse the same on every locale, and
                        // AllowThousands also accepts "1,000". Bad values are logged and skipped.
                        if (float.TryParse(element.GetAttribute("Value"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val) == false)
                        {
                            Debug.LogError("invalid bucket threshold value");
                        }
                        else
                        {
                            Thresholds.Add(val);
                        }
                    }
                    else if (element.Name == "Thresholds")
                    {
                        // Thresholds start, end, inc
                        float start;
                        float end;
                        float increment;
                        // A series needs all three attributes and a positive increment; otherwise
                        // the loop below could never end, and the element is skipped without a
                        // log. Start 0, End 10, Increment 5 adds 0, 5 and 10.
                        if (float.TryParse(element.GetAttribute("Start"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out start) &&
                            float.TryParse(element.GetAttribute("End"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out end) &&
                            float.TryParse(element.GetAttribute("Increment"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out increment) &&
                            increment > 0f)
                        {
                            float val = start;
                            while(val <= end)
                            {
                                Thresholds.Add(val);
                                val += increment;
                            }
                        }
                    }
                }
            }
        }

        // An empty table reports failure. Duplicate thresholds are kept.
        if(Thresholds.Count <= 0)
        {
            return false;
        }

        Thresholds.Sort();

		return true;
	}

	/// <summary>
	/// Returns the index of the first threshold strictly above val, except that the last one also
	/// counts when equal. For [0,5,10]: -1 gives 0, 3 gives 1, 5 gives 2, 10 gives 2 and 11 gives
	/// 3. It needs at least one threshold, because Thresholds[count - 1] is read.
	/// </summary>
	public int IndexOfFirstAbove (float val)
	{
        int count = Thresholds.Count;
		for(int i=0; i<count-1; ++i)
		{
			if(val < Thresholds[i])
			{
				return i;	// val at or above previous, less than this
			}
		}

		// at or above the second to last one
		if(val <= Thresholds[count - 1])
		{
			return count - 1;	// less than or equal to last one
		}

		return count;
	}

	/// <summary>
	/// For [0,5,10]: -1 gives "&lt; 0", 3 gives "0-5", 10 gives "5-10" and 11 gives "&gt; 10". The
	/// numbers are formatted with the current culture.
	/// </summary>
	public string Bucket (float val)
	{
		int idxAbove = IndexOfFirstAbove(val);
		if(idxAbove == 0)
		{
			return "< " + Thresholds[0];
		}
		
		if(idxAbove >= Thresholds.Count)
		{
			return "> " + Thresholds[Thresholds.Count - 1];
		}
		
		return Thresholds[idxAbove - 1] + "-" + Thresholds[idxAbove];
	}
}
