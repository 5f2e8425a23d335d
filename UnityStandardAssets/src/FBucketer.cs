/*
 * Loads named threshold tables from an XML asset into a static dictionary and answers label
 * lookups by table name. Each child element is parsed by FBucketInfo, and only tables that load at
 * least one threshold are kept.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class FBucketer
{
    public static void Init(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if(root == null)
        {
            return;
        }

        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (element != null)
                {
                    string bucketName = element.GetAttribute("Name");
                    if (bucketName != null)
                    {
                        FBucketInfo info = new FBucketInfo();
                        if (info.LoadXml(element))
                        {
                            // Dictionary.Add throws on a repeated name, including when Init runs
                            // twice on the same file.
                            mBucketInfos.Add(bucketName, info);
                        }
                    }
                }
            }
        }
    }

	public static string Bucket (string bucketInfoName, float val)
	{
		FBucketInfo info;
		// An unknown table name yields an empty string rather than an error.
		if(mBucketInfos.TryGetValue(bucketInfoName, out info) == false)
		{
			return "";
		}

		return info.Bucket(val);
	}

    protected static Dictionary<string, FBucketInfo> mBucketInfos = new Dictionary<string, FBucketInfo>();
}
