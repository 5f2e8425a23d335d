using System;
using System.Collections.Generic;
using System.Xml;

public class FUnitActionParamsManager
{
    public static bool AddUnitActionParams( string filename )
    {
        XmlElement root = FUtil.LoadXmlAsset( filename );
        if( root == null )
            return false;

        return LoadXml( root );
    }

    public static bool LoadXml( XmlElement root )
    {
        // Save/Load expects a non-resizing array of default parameter data
        // DO NOT LET THIS RESIZE OR ADD DATA BY SOME OTHER MEANS!!!
        // DO NOT RELEASE DATA IN THIS ARRAY WHILE THE GAME IS RUNNING!!!
        foreach( XmlNode childNode in root.ChildNodes )
        {
            if( childNode.NodeType != XmlNodeType.Element )
                continue;

            XmlElement childElement = childNode as XmlElement;

            string type = childElement.GetAttrib( "Type", "" );

            if( !FCoreUtil.Valid( type ) )
                return false;

            // Without a valid type or a type the factory knows, the rest of the file is abandoned.
            // Entries already added stay in place.
            FUnitActionParams actionParams = FDerivedTypeFactory<FUnitActionParams>.Create( type, false );

            if( actionParams == null )
                return false;

            actionParams.LoadDefault();
            // The default is taken before LoadXml, so it holds only LoadDefault values. A later
            // entry of the same type overwrites it.
            mActionDefaults[ type ] = actionParams.DeepCopy();

            // Entries that fail to parse are skipped without failing the file. Add throws if a
            // name repeats.
            if( actionParams.LoadXml( childElement ) )
            {
                mActionParams.Add( actionParams.Name, actionParams );
            }
        }

        return true;
    }

  /// <summary>
  /// Looks up by name first, then by type default. Returns null if neither matches or the stored
  /// object is not a T.
  /// </summary>
  public static T GetUnitActionParams<T>(string name, string type) where T : FUnitActionParams
    {
    if (name == null)
      return null;

    FUnitActionParams unitActionParams;
    if (!mActionParams.TryGetValue(name, out unitActionParams))
    {
      if (type == null)
      {
        return default(T);
      }
      else if (!mActionDefaults.TryGetValue(type, out unitActionParams))
      {
        return default(T);
      }
    }

    return unitActionParams as T;
  }

  protected static Dictionary<string, FUnitActionParams> mActionParams = new Dictionary<string, FUnitActionParams>();
  // Save/Load expects a non-resizing array of default parameter data
  // DO NOT LET THIS RESIZE OR ADD DATA BY SOME OTHER MEANS!!!
  // DO NOT RELEASE DATA IN THIS ARRAY WHILE THE GAME IS RUNNING!!!
  protected static Dictionary<string, FUnitActionParams> mActionDefaults = new Dictionary<string, FUnitActionParams>();
}
