using System;

//Versioning system
public class FVersionInfo {
    //Use this to identify the build
    public static string VersionNumberString = "0.0.0";
    protected static int mBuildNumber = -1;
    public static int BuildNumber { get { return mBuildNumber; } set { mBuildNumber = value; } }

    //Core version number to be placed in encrypted save files
    protected static int mCoreBuildNumber = -1;
    public static int CoreBuildNumber { get { return mCoreBuildNumber; } set { mCoreBuildNumber = value; } }

    protected static int mMajorVersionNumber = -1;
    public static int MajorVersionNumber { get { return mMajorVersionNumber; } set { mMajorVersionNumber = value; } }

    protected static int mMinorVersionNumber = -1;
    public static int MinorVersionNumber { get { return mMinorVersionNumber; } set { mMinorVersionNumber = value; } }

    public static string CompoundCoreBuildNumber { get { return CoreBuildNumber.ToString() + "-final"; } }

    //The git branch we built off of.
    public static string Branch = "unset";

    //The global version string that can be displayed to the user
    protected static string mVersionString = null;

    //Outcome type, defined as a static variable because the QABOX bug reporter looks at it.
    public static string BuildVariant = "worldwide";

    #region Init
    //----------------------------------------------------------------
    public static void Init() {
        //Load the build number from the text file we create during build time.
        //This will let us track the build via bug reports
        string buildNumberText = FApp.LoadDataTextAsset("BuildNumber.txt");
        {
            // Null or blank text parses as failure, leaving both numbers at -1.
            if (Int32.TryParse(((null != buildNumberText) ? buildNumberText : "").Trim(), out mBuildNumber)) {
                // Keeps the low six digits, e.g. build 12345678 gives core 345678.
                mCoreBuildNumber = mBuildNumber % 1000000;
            } else {
                mBuildNumber = -1;
                mCoreBuildNumber = -1;
            }
        }

        //Load the semantic versioning number
        string versionNumber = FApp.LoadDataTextAsset("VersionNumber.txt");
        {
            if (versionNumber != null) {
                versionNumber = versionNumber.Trim();
                if (versionNumber.Length > 0) {
                    VersionNumberString = versionNumber;
                }
            }

            // Reset first so a version string with fewer than two parts reports -1 for both.
            mMajorVersionNumber = -1;
            mMinorVersionNumber = -1;
            if (!String.IsNullOrEmpty(VersionNumberString)) {
                string[] versionNumbers = VersionNumberString.Split('.');
                // "2.7.1" gives major 2, minor 7; a non-numeric major skips the minor, leaving it
                // -1.
                if (versionNumbers.Length >= 2 &&
                    Int32.TryParse(versionNumbers[0], out mMajorVersionNumber)) {
                    Int32.TryParse(versionNumbers[1], out mMinorVersionNumber);
                }
            }
        }

        //Load the branch
        string branch = FApp.LoadDataTextAsset("Branch.txt");
        {
            if (branch != null) {
                branch = branch.Trim();
                if (branch.Length > 0) {
                    Branch = branch;
                }
            }
        }

        // Computed once here; GetVersionString returns "(unknown)" until Init has run.
        mVersionString = ComputeVersionString();
    }

    //Build a version string, to be displayed to the user
    //----------------------------------------------------------------
    public static string GetVersionString() {
        if (mVersionString==null) {
            return "(unknown)";
        }
        return mVersionString;
    }

    //Compute the version string presently
    //----------------------------------------------------------------
    protected static string ComputeVersionString() {
        string versionstring = "release";
        versionstring += " BUILD_FINAL";

        return
            VersionNumberString + " ("+ CoreBuildNumber + ") -- " + versionstring;
    }
    #endregion

    #region Bug Reporting
    //Google Play public key, used to validate transactions
    public static string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    //Facebook Application ID, used to identify our deep link urls
    public static string FacebookAppID = "YOUR_FACEBOOK_APP_ID";
    #endregion
}
