/*
 * Holds save-format version numbers: an attribute tags code with one, and FSaveVersionInfo pairs a
 * save version with a static field that receives the loaded version.
 */
using System;
using System.Reflection;

#region DocTag
public class SaveVersion : System.Attribute
{
	public int Version;

	public SaveVersion(int version)
	{
		this.Version = version;
	}

}

public class FSaveVersionInfo
{
	public int SaveVersion;
	protected System.Reflection.FieldInfo LoadVersionFieldInfo;
	public void SetLoadVersion(int version)
	{
		// A null target means the field must be static.
		this.LoadVersionFieldInfo.SetValue(null, version);
	}

	public FSaveVersionInfo(int saveVersion, System.Reflection.FieldInfo loadVersionFieldInfo)
	{
		this.SaveVersion = saveVersion;
		this.LoadVersionFieldInfo = loadVersionFieldInfo;
	}
}
#endregion
