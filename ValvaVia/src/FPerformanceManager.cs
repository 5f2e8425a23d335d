/*
 * Picks startup graphics settings and reacts to low system memory. Memory is classified once:
 * LowMemoryMode and MemoryPerformanceLevel both call DetectMemorySituation, which caches the
 * MemoryIsAProblem result on first access. GetMaxMipQuality, SafetyUpadeMipLevel,
 * UpdateTextureQualityFromAvailMem and GetDefaultQualityLevels read that cached state to cap
 * texture resolution or lower quality. A quality level from 0 to 4 and a mip setting combine into
 * Unity's flat quality index.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPerformanceManager
{

    // Mirrors what unity does except allows lower QL
    public const int MinumumQualityLevel = 0;
    public const int MaximumQualityLevel = QL_ShadowsHigh;
    public const int MipLimit = 1;

    public enum eMemoryPerformanceLevel
    {
        NA,
        OK,
        BelowHardLimit,
        BelowSoftLimit
    }

    private const int QL_Lowest = 0;
    private const int QL_ShadowsOff = 1;
    private const int QL_ShadowsLow = 2;
    private const int QL_ShadowsMed = 3;
    private const int QL_ShadowsHigh = 4;

    private static Dictionary<string, int> DefaultQualityLevelByDevice = null;

    public static int InitialResolutionWidth = -1;
    public static int InitialResolutionHeight = -1;

    public static bool LowMemoryMode
    {
        get
        {
            DetectMemorySituation();

            return mLowMemoryMode;
        }
    }

    public static eMemoryPerformanceLevel MemoryPerformanceLevel
    {
        get
        {
            DetectMemorySituation();
            return mMemoryPerformanceLevel;
        }
    }

    /// <summary>
    /// Set by the first DetectMemorySituation call and never reset, so the memory classification is
    /// fixed for the rest of the process.
    /// </summary>
    private static bool mLowMemModeInit = false;
    private static bool mLowMemoryMode = false;
    private static eMemoryPerformanceLevel mMemoryPerformanceLevel = eMemoryPerformanceLevel.OK;


    /// <summary>
    /// Clamps the mip setting to at most MipLimit, then offsets by 5 per mip step; e.g. level 3
    /// with maxMipSetting 2 gives min(1,2)*5+3 = 8, and with 0 gives 3.
    /// </summary>
    public static int GetUnityRawQualityLevel(int qualityLevel, int maxMipSetting)
    {
        int unityQualityLevel = 0;

        int minMip = Mathf.Min(MipLimit, maxMipSetting);

        unityQualityLevel = minMip * 5 + qualityLevel; // there are 5 QL (0-4 inclusive)

        return unityQualityLevel;
    }


    /// <summary>
    /// Only raises masterTextureLimit to the low-memory cap and never lowers a stricter existing
    /// value.
    /// </summary>
    public static void SafetyUpadeMipLevel()
    {
        int limitLevel = GetMaxMipQuality();
        if (QualitySettings.masterTextureLimit < limitLevel)
            QualitySettings.masterTextureLimit = limitLevel;
    }

    static void InitQLDefaults()
    {
        if (DefaultQualityLevelByDevice != null)
            return;

        DefaultQualityLevelByDevice = new Dictionary<string, int>();
    }

    static bool TryGetQLByGPUAndScreenSize(string gpuName, int screenWidth, int screenHeight, out int qualityLevel)
    {
        InitQLDefaults();
        qualityLevel = 0;

        return false;
    }

    /// <summary>
    /// InitQLDefaults creates this table empty, so the lookup finds a match only if entries are
    /// added to DefaultQualityLevelByDevice.
    /// </summary>
    static bool TryGetQLByDeviceName(string deviceName, out int qualityLevel)
    {
        InitQLDefaults();
        qualityLevel = 0;

        if (DefaultQualityLevelByDevice == null)
            return false;


        if (DefaultQualityLevelByDevice.TryGetValue(deviceName, out qualityLevel))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts from the highest settings and degrades. Under 2048 MB of system memory it drops to
    /// QL_Lowest without AA, and low-memory mode turns HD textures off. A device-model match then
    /// replaces qualityLevel but leaves both flags alone.
    /// </summary>
    public static void GetDefaultQualityLevels(out int qualityLevel, out bool enableAA, out bool enableHDTex)
    {
        qualityLevel = QL_ShadowsHigh;
        enableAA = true;
        enableHDTex = true;

        int sysMem = SystemInfo.systemMemorySize;

        int screenWidth = Screen.currentResolution.width;
        int screenHeight = Screen.currentResolution.height;
        string deviceModel = SystemInfo.deviceModel;
        string graphicsDevice = SystemInfo.graphicsDeviceName;

        if (sysMem < 2048)
        {
            qualityLevel = QL_Lowest;
            enableAA = false;
        }
        
        if(GetMaxMipQuality() > QL_Lowest)
        {
            enableHDTex = false;
        }


        int modelOrGpuBasedQL = 0;
        if (TryGetQLByDeviceName(deviceModel, out modelOrGpuBasedQL))
        {
            qualityLevel = modelOrGpuBasedQL;
        }
        if (TryGetQLByGPUAndScreenSize(graphicsDevice, Screen.width, Screen.height, out modelOrGpuBasedQL))
        {
            qualityLevel = modelOrGpuBasedQL;
        }
    }

    public static void DetectMemorySituation()
    {
        if (mLowMemModeInit == true)
            return;

        mLowMemModeInit = true;

        eMemoryPerformanceLevel performanceLevel;
        mLowMemoryMode = MemoryIsAProblem(out performanceLevel);
        mMemoryPerformanceLevel = performanceLevel;
    }

    /// <summary>
    /// Returns true when memory is below the soft limit. For example, 1000 MB is under 1024 but not
    /// under 900, giving BelowSoftLimit, and 800 MB gives BelowHardLimit. A size of 0 or less
    /// counts as OK, and the LowMemTest config flag forces BelowSoftLimit whatever the size.
    /// </summary>
    public static bool MemoryIsAProblem(out eMemoryPerformanceLevel perfQuality)
    {
        int sysMem = SystemInfo.systemMemorySize;

        int limitForPoorPerf = 900;
        int limitForHardToPlay = 900;

        limitForPoorPerf = 1024;

        if(FConfigCore.LowMemTest)
        {
            perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;
            return true;
        }

        if (sysMem > 0 && sysMem < limitForPoorPerf)
        {
            perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;
            if (sysMem < limitForHardToPlay )
                perfQuality = eMemoryPerformanceLevel.BelowHardLimit;

            return true;
        }

        perfQuality = eMemoryPerformanceLevel.OK;
        return false;
    }

    /// <summary>
    /// In low-memory mode this caps textures at MipLimit. Once FApp.InitComplete is true, it does
    /// so only below the hard limit.
    /// </summary>
    public static void UpdateTextureQualityFromAvailMem()
    {
        if (LowMemoryMode)
        {
            if (!FApp.InitComplete || MemoryPerformanceLevel == eMemoryPerformanceLevel.BelowHardLimit)
                QualitySettings.masterTextureLimit = MipLimit;
        }
    }

    /// <summary>
    /// Returns MipLimit in low-memory mode and 0 otherwise, so GetDefaultQualityLevels also uses it
    /// as a low-memory test.
    /// </summary>
    public static int GetMaxMipQuality()
    {
        int maxMip = 0;

        if (LowMemoryMode)
        {
            maxMip = MipLimit;
        }
        return maxMip;
    }

    public static void TryReduceResolutionForPerformance()
    {
    }


    public static void RestoreResolution()
    {
    }
}
