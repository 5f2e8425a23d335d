/*
 * Draws a live frame-time graph as a single overlay object. Enable creates that object once, keeps
 * it across scene loads and turns it on or off. PageDebugInit attaches the line graph to the debug
 * page only while the object is active. Each Update records the real time since the previous frame
 * into a 100-entry buffer and rebuilds the line: one point per entry, colored by how slow the
 * frame was.
 */
using System;
using UnityEngine;

public class FFPSGraph : MonoBehaviour
{
    private const int cFrameHistory = 100;

    private const float cMaxFrameTime = 0.2f;

    /// <summary>
    /// Frames longer than this, but not longer than the warning time, are drawn yellow, or blue in
    /// color-blind mode.
    /// </summary>
    private const float cTargetFrameTime = 0.018f;

    /// <summary>
    /// Frames longer than this are drawn red.
    /// </summary>
    private const float cWarningFrameTime = 0.034f;

    private const float cLineWidth = 2f;

    private const float cWidth = 400f;

    private const float cHeight = 400f;

    /// <summary>
    /// The single shared graph instance; Enable creates it only when asked to enable and none
    /// exists yet.
    /// </summary>
    protected static FFPSGraph msFPSGraph;

    protected CircularBuffer<float> mFrameTimes = new CircularBuffer<float>(100, true);

    protected float mLastTime;

    private FLineNode mGraph;

    public static FFPSGraph Instance
    {
        get
        {
            return FFPSGraph.msFPSGraph;
        }
    }

    public static void Enable(bool enable)
    {
        // Does nothing before app start-up has completed, so calls made that early are not
        // remembered.
        if (!FApp.InitComplete)
        {
            return;
        }
        if (enable && FFPSGraph.msFPSGraph == null)
        {
            GameObject gameObject = new GameObject("zzzzzzFPSGraph");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            gameObject.layer = FPhysicsLayers.UIIndex;
            FFPSGraph.msFPSGraph = gameObject.AddComponent<FFPSGraph>();
            FFPSGraph.msFPSGraph.Init();
        }
        if (FFPSGraph.msFPSGraph != null)
        {
            FFPSGraph.msFPSGraph.gameObject.SetActive(enable);
            if (FApp.HUD != null)
            {
                // Reattaches or detaches the graph on the debug page to match the new active
                // state.
                FFPSGraph.PageDebugInit(FApp.HUD.PageDebug);
            }
        }
    }

    public static void PageDebugInit(FPageDebug page)
    {
        if (page != null && FFPSGraph.Instance != null && FFPSGraph.Instance.Graph != null)
        {
            // Moves the graph's origin to minus half the screen width and height.
            FFPSGraph.Instance.Graph.x = -Futile.Screen.HalfWidth;
            FFPSGraph.Instance.Graph.y = -Futile.Screen.HalfHeight;
            if (FFPSGraph.msFPSGraph.gameObject.activeSelf)
            {
                FFPSGraph.Instance.Graph.SetParent(page);
                return;
            }
            FFPSGraph.Instance.Graph.Unparent();
        }
    }

    public FLineNode Graph
    {
        get
        {
            return this.mGraph;
        }
    }

    private void Init()
    {
        this.mGraph = new FLineNode(2f);
        this.mLastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        // Uses realtimeSinceStartup, so the recorded time is unaffected by Unity's time scale.
        float num = Time.realtimeSinceStartup - this.mLastTime;
        this.mLastTime = Time.realtimeSinceStartup;
        float item = num;
        this.mFrameTimes.Put(item);
        if (this.mGraph == null)
        {
            return;
        }
        float num2 = 0f;
        this.mGraph.Points.Clear();
        this.mGraph.Colors.Clear();
        int num3 = 0;
        foreach (float num4 in this.mFrameTimes)
        {
            if (num4 > num2)
            {
                num2 = num4;
            }
            // Spikes are capped at 0.2 seconds and scaled by 2000, so the tallest bar is 400
            // units. For example, a 0.05-second frame is drawn 100 units high and red.
            float y = Mathf.Min(0.2f, num4);
            // Points are 4 units apart, so 100 entries span the 400-unit width.
            this.mGraph.Points.Add(new Vector2((float)num3 * 4f, y * 2000f));
            if (num4 > 0.034f)
            {
                this.mGraph.Colors.Add(Color.red);
            }
            else if (num4 > 0.018f)
            {
                if (FConfig.ColorBlindFPSGraph)
                {
                    this.mGraph.Colors.Add(Color.blue);
                }
                else
                {
                    this.mGraph.Colors.Add(Color.yellow);
                }
            }
            else if (FConfig.ColorBlindFPSGraph)
            {
                this.mGraph.Colors.Add(Color.white);
            }
            else
            {
                this.mGraph.Colors.Add(Color.green);
            }
            num3++;
        }
        this.mGraph.Invalidate();
    }

    public FFPSGraph()
    {
    }
}
