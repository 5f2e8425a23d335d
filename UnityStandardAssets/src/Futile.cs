/*
 * Owns the Futile content tree, its cameras and the static managers, and drives input dispatch,
 * hover tracking, redraw and cleanup for it. Awake makes this the single Instance and disables it,
 * so Update does not run until Init has built the screen, both cameras and the managers. Each
 * Update runs a due GC step, walks the tree to rebuild the hover lists and input map categories,
 * then updates the screen and fires update signals. Render redraws every stage, queueing render
 * layers that RenderPendingCamera draws in batches through one camera whenever the clip rect
 * changes, then runs late updates and layer and atlas cleanup. Input events go up the focus chain
 * and then depth-first through the tree, stopping when consumed or after a modal node handles
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

//
//  The primary functionalities of Futile include:
//      - Futile.Screen
//      - Futile.AtlasManager (creation/location of FAtlas objects)
//      - Futile.SpriteAnimManager object (central management class for Futile sprite animations)
//      - The FNode render/update loop and general tree structure
//      - Forwarding of mouse and keyboard input messages (using the event pipeline+model)
//
// In most usages of futile, a user won't access a Futile object directly, but instead
// use a FStage object and stick things on it.
//

public class Futile : MonoBehaviour, FRootInputHandlerInterface
{          
    //
    // Instance members
    //
    public static Futile Instance = null;

    //Futile.Screen, Futile.AtlasManager, etc
    public static FScreen Screen;   
    /// <summary>
    /// AtlasManager and SpriteAnimManager are created in Init and stay null until then.
    /// </summary>
    public static FAtlasManager AtlasManager;
    public static FSpriteAnimManager SpriteAnimManager;

    //Root node passed to Unity's render pipeline. Contains all of Futile's content.
    // This is the root node of a tree of FNodes that represent all the content on the screen.
    protected static FNode mRoot = new FNode("Futile.Root");    

    // Stack containing all active modal nodes. Only the current (last) one can get input.
    protected static List<FNode> mModalStack = new List<FNode>();
    
    //Nodes that have focus get first crack at some inputs
    public static FNode FocusNode {get; protected set;}

    //Marker that indicates that the user is in an actual game, used to trigger
    // stats collection (typically)
    public static bool IsInAGame = false;

    //Assistants to find nodes under the mouse cursor
    // the root input handler will clear these out and
    //  re-discover them every frame
    protected static List<FNode> mHoverNodes = new List<FNode>();
    /// <summary>
    /// Holds the most recently visited hovered FUICollider and the hovered nodes visited after it,
    /// because RecurseNodeGraph clears this list each time it meets a hovered collider.
    /// </summary>
    protected static List<FNode> mUnblockedHoverNodes = new List<FNode>();
    /// <summary>
    /// Hovered colliders in walk order, so the last entry is the collider visited last.
    /// </summary>
    protected static List<FUICollider> mHoverColliders = new List<FUICollider>();


    //Is this version of futile on a small screen?
    public static bool OnSmallScreen;
  
    /// <summary>
    /// Scale from Futile units to pixels: a pixel value equals units times DisplayScale, and the
    /// inverse goes back. With DisplayScale 2, 100 units span 200 pixels.
    /// </summary>
    public static float DisplayScale;   
    public static float DisplayScaleInverse;
    public static float ResourceScale;  
    public static float ResourceScaleInverse;
    public static string ResourceSuffix;
   
    //Quads per layer defaults
    internal static int StartingQuadsPerLayer; //Default 250
    /// <summary>
    /// These three are copied from FutileParams by Init and stay zero until Init runs.
    /// </summary>
    internal static int QuadsPerLayerExpansion; //Default 16
    internal static int MaxEmptyQuadsPerLayer; //Default 50

    //definitions for the futile camera layers  
    public const int cActiveCameraLayer = 30;                
    /// <summary>
    /// Queued render layers are moved to the active layer only while the camera renders and back to
    /// the inactive layer afterwards; because the camera's culling mask holds only the active
    /// layer, each render draws only the current batch.
    /// </summary>
    public const int cInactiveCameraLayer = 31;   

    //Proper Futile camera - actually Futile itself can exist without a camera but not render to the screen
    protected static Camera mCamera;  

    //Helper camera that renders nothing itself; it carries the FutileRender component and the audio listener
    protected static Camera mHelperCamera;

    /// <summary>
    /// Stage being redrawn; GetNextCamera closes this stage's current layer, so Render sets it
    /// before each stage's Redraw.
    /// </summary>
    protected static FStage mCurrentRenderStage;
   
    protected FutileParams mFutileParams;

    //Hook used to open the platform's on-screen keyboard
    public Action<Action<bool, string>, FKeyboardOptions, string, string> OpenAppKeyboard;

    //Node under which everything is rendered with the sepia effect (null if none)
    protected static FNode mSepiaUnderNode;
    protected static float mCurrentSepiaFactor;

    /// <summary>
    /// Set whenever the stage list is rebuilt, passed to every stage's Redraw in the next Render,
    /// then cleared at the end of that Render.
    /// </summary>
    protected static bool mDepthChangeNeeded = false;
    protected static bool mCameraClearColor = true;

    //How far this thing thinks it is from the camera
    // this should be as close to the camera's far clip plane as possible so nothing gets culled, but not TOO much
    // because it's now how z-ordering is done...   
    protected float mGOZValue;
    /// <summary>
    /// The setter clamps the value to at least 100 past the camera's near clip plane and needs
    /// mCamera, so it works only after Init. With near -150 the minimum is -50; Render sets 0.9 of
    /// the far plane, 4500 for a far plane of 5000.
    /// </summary>
    public float GOZValue
    {
       get { return mGOZValue; }
       set { 
            mGOZValue = value;

            float minGOZValue = mCamera.nearClipPlane + 100; //just moving it a couple pixels in front of the near clip plane
            if(mGOZValue < minGOZValue) mGOZValue = minGOZValue; //just ignore the new value since it's too close and will break            
       }
    }
   
    public static Camera Camera
    {
       get { return mCamera; }
    }

    public static FNode Root 
    {
      get { return mRoot; }
    }

    //List of all stages. In reality, you only really need one stage typically
    protected static List<FStage> mStages = new List<FStage>();
    public static List<FStage> Stages 
    {
      get { return mStages; }
    }

    /// <summary>
    /// Null and non-modal nodes are ignored. A node already in the stack is moved to the end, so
    /// each node appears at most once and the last one added is on top. The event dispatch in this
    /// class reads each node's Modal flag instead of this stack.
    /// </summary>
    public void AddModalNode (FNode n)
    {
        if (n == null) return;
        if (n.Modal == false) return;
        if(mModalStack.Contains(n))
        {
            mModalStack.Remove(n);
        }
        mModalStack.Add(n);
    }

    /// <summary>
    /// Because AddModalNode keeps entries unique, removing the first match removes the node
    /// entirely; a node not in the stack is a no-op.
    /// </summary>
    public void RemoveModalNode(FNode n)
    {
        if (n == null) return;
        if (n.Modal == false) return;
        mModalStack.Remove(n);
    }

    //
    // Futile Instance Methods
    //
    protected void Awake()
    {
        // Unity would otherwise call Update, which uses Screen, before Init creates it; Init sets
        // enabled back to true.
        Instance = this;
        enabled = false;
        name = "Futile";

        //Default Focus
        FocusNode = Root;

        // Sets two static defaults on Go before any other Futile code runs.
        Go.defaultEaseType = GoEaseType.Linear;
        Go.duplicatePropertyRule = GoDuplicatePropertyRuleType.RemoveRunningProperty;
    }

    /// <summary>
    /// Walks from the focus node up through its parents, letting each handle the event. It stops
    /// once the event is consumed or after a modal node has handled it, so ancestors of a modal
    /// node never see it. With focus on a button inside a modal panel inside a stage, the button
    /// and panel get the event and the stage does not.
    /// </summary>
    private void BubbleUpKeyEvent(float deltaTime, FKeyEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleKeyEvent(deltaTime, e);
            if (e.Consumed)
                return;
            if (n.Modal)
                return;
        }
    }

    /// <summary>
    /// Same focus-chain walk as BubbleUpKeyEvent, for text entry events.
    /// </summary>
    private void BubbleUpTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleTextEntryEvent(deltaTime, e);
            if (e.Consumed)
                return;
            if (n.Modal)
                return;
        }
    }

    /// <summary>
    /// Same focus-chain walk as BubbleUpKeyEvent, for gamepad events.
    /// </summary>
    private void BubbleUpGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleGamepadEvent(deltaTime, e);
            if (e.Consumed)
                return;
            if (n.Modal)
                return;
        }
    }

    /// <summary>
    /// Post-order walk: children from the last index to the first, each subtree fully before the
    /// next, then the node itself. Invisible nodes skip their whole subtree. For root children A
    /// and B with B modal, B's subtree and B run, mHitModal becomes true, and A and the root never
    /// see the event. Nodes already visited by BubbleUpKeyEvent can receive the event a second time
    /// here.
    /// </summary>
    private void RecurseKeyEvent(float deltaTime, FKeyEvent e, FNode n)
    {
        if (n == null) return;
        if (e == null) return;
        if(n.Visible == false) return;
        if(mHitModal) return;

        for(int i = n.GetChildCount() - 1; i >= 0; i--)
        {            
            RecurseKeyEvent(deltaTime, e, n.GetChildAt(i));

            //Consumed Event
            if(e.Consumed) return;
            if (mHitModal) return;
        }
        //Now try the finished node
        n.HandleKeyEvent(deltaTime, e);
        // Set whether or not the modal node consumed the event, so nothing earlier in the walk
        // order or above it receives the event.
        if (n.Modal)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same post-order, last-child-first walk as RecurseKeyEvent, for text entry.
    /// </summary>
    private void RecurseTextEntryEvent(float deltaTime, FTextEntryEvent e,FNode n)
    {
        if (n == null) return;
        if (e == null) return;
        if(n.Visible == false) return;
        if (mHitModal) return;

        for(int i = n.GetChildCount() - 1; i >= 0; i--)
        {            
            RecurseTextEntryEvent(deltaTime, e, n.GetChildAt(i));
            if(e.Consumed) return;
            if(mHitModal) return;
        }
        //Now try the finished node
        n.HandleTextEntryEvent(deltaTime, e);
        if (n.Modal)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same post-order walk as RecurseKeyEvent, for gamepad events.
    /// </summary>
    private void RecurseGamepadEvent(float deltaTime, FGamepadEvent e, FNode n)
    {
        if (n == null) return;
        if (e == null) return;
        if (n.Visible == false) return;
        if (mHitModal) return;

        for (int i = n.GetChildCount() - 1; i >= 0; i--)
        {
            RecurseGamepadEvent(deltaTime, e, n.GetChildAt(i));
            if (e.Consumed) return;
            if (mHitModal) return;
        }
        //Now try the finished node
        n.HandleGamepadEvent(deltaTime, e);
        if (n.Modal)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same post-order walk as RecurseKeyEvent, for touches: children get the touch before their
    /// parent, and a modal node blocks everything visited after it.
    /// </summary>
    private void RecurseTouchEvent(float deltaTime, FTouch e, FNode n)
    {
        if(n == null) return;
        if(e == null) return;
        if(n.Visible == false) return;
        if (mHitModal) return;

        //First run the touch event down the tree to this node's children
        // to give them a chance at it first

        for(int i = n.GetChildCount() - 1; i >= 0; i--)
        {            
            RecurseTouchEvent(deltaTime, e, n.GetChildAt(i));
            
            //Consumed Event
            if(e.Consumed) return;
            if(mHitModal) return;
        }

        //Now try the finished node
        n.HandleTouchEvent(deltaTime, e);
        if (n.Modal)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same post-order walk as RecurseKeyEvent, for scroll wheel events.
    /// </summary>
    private void RecurseScrollWheelEvent(float deltaTime, FScrollWheelEvent e, FNode n)
    {
        if (n == null) return;
        if (e == null) return;
        if (n.Visible == false) return;
        if (mHitModal) return;

        for (int i = n.GetChildCount() - 1; i >= 0; i--)
        {
            RecurseScrollWheelEvent(deltaTime, e, n.GetChildAt(i));
            if (e.Consumed) return;
            if (mHitModal) return;
        }
        //Now try the finished node
        n.HandleScrollWheelEvent(deltaTime, e);
        if (n.Modal)
        {
            mHitModal = true;
        }
    }

    //
    // FRootInputHandlerInterface
    //
    private const int cRootInputHandlerPriority = 20;
    /// <summary>
    /// Reports the root node's handler name as this handler's name.
    /// </summary>
    public string InputHandlerName { get { return Root.InputHandlerName; } }
    public int GetRootInputHandlerPriority() { return cRootInputHandlerPriority; }
    /// <summary>
    /// Per-dispatch flag that each Handle method resets before its tree walk; HitModal lets callers
    /// check afterwards whether a modal node stopped the walk.
    /// </summary>
    protected bool mHitModal = false;
    public bool HitModal { get { return mHitModal; } }

    /// <summary>
    /// The focus chain gets the first chance; the full tree walk runs only if the event is still
    /// unconsumed. mHitModal is cleared first because it still holds the previous dispatch's
    /// result.
    /// </summary>
    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null) return;

        BubbleUpKeyEvent(deltaTime, e);
        if (e.Consumed) return;

        mHitModal = false;
        FNode n = mRoot;
        RecurseKeyEvent(deltaTime, e, n);
        if (e.Consumed)
        { }
    }

    //
    // FScrollWheelEvent
    //

    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        // Scroll wheel events go straight to the tree walk without visiting the focus chain.
        if (e == null) return;       

        mHitModal = false;
        FNode n = mRoot;
        RecurseScrollWheelEvent(deltaTime, e, n);
        if (e.Consumed)
        { }
    }

    //
    // FGamepadEvent
    //
    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        // Same two-stage dispatch as HandleKeyEvent: focus chain first, then the tree walk if
        // unconsumed.
        if (e == null) return;

        BubbleUpGamepadEvent(deltaTime, e);
        if (e.Consumed) return;

        mHitModal = false;
        FNode n = mRoot;
        RecurseGamepadEvent(deltaTime, e, n);
        if (e.Consumed)
        {
        }
    }

    //
    // FTouchEvent
    //
    public void HandleTouchEvent(float deltaTime, FTouch t)
    {
        // Touches skip the focus chain and go straight to the tree walk from the root.
        if(t == null) return;
        
        mHitModal = false;
        FNode n = mRoot;
        RecurseTouchEvent(deltaTime, t, n);
        if(t.Consumed) { }
    }
  
    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
      // Same two-stage dispatch as HandleKeyEvent, for text entry.
      if(e == null) return;

      BubbleUpTextEntryEvent(deltaTime, e);
      if(e.Consumed) return;

      mHitModal = false;
      FNode n = mRoot;
      RecurseTextEntryEvent(deltaTime, e, n);
      if(e.Consumed) { }
    }
  
    public void Init(FutileParams futileParams)
    {
        enabled = true;

        mFutileParams = futileParams;
        StartingQuadsPerLayer = mFutileParams.StartingQuadsPerLayer;
        QuadsPerLayerExpansion = mFutileParams.QuadsPerLayerExpansion;
        MaxEmptyQuadsPerLayer = mFutileParams.MaxEmptyQuadsPerLayer;

        // Screen must exist before the camera setup below, which reads its pixel height.
        Screen = new FScreen(mFutileParams);
      
        GameObject camerasGO = new GameObject("zzzzCameras");        
        camerasGO.transform.parent = base.gameObject.transform; //set as child so it uses the same object layer, so touch input won't hit it
      
        GameObject helperCamGO = new GameObject();
        helperCamGO.transform.parent = camerasGO.transform;
        helperCamGO.layer = base.gameObject.layer;

        int cameraDepth = 90;

        // mCamera is the camera that draws Futile content: it clears depth only and culls
        // everything but the active layer. Its orthographic size is half the pixel height in
        // Futile units; a pixel height of 1080 with DisplayScaleInverse 0.5 gives 270.
        mCamera = helperCamGO.AddComponent<Camera>();
        mCamera.name = "Camera" + 0;
        mCamera.clearFlags = CameraClearFlags.Depth;
        mCamera.nearClipPlane = -150f;
        mCamera.farClipPlane = 5000;
        mCamera.depth = cameraDepth;
        mCamera.rect = new Rect(0,0,1,1);
        mCamera.backgroundColor = mFutileParams.BackgroundColor;
        mCamera.cullingMask = 1 << cActiveCameraLayer;
        mCamera.allowHDR = false;
        mCamera.allowMSAA = false; //must be false so we don't wreck text? nope, that doesn't seem to do it, actually

        mCamera.orthographic = true;
        mCamera.orthographicSize = Screen.PixelHeight/2*DisplayScaleInverse;

        // helperCamGO carries mCamera while this cameraGO carries mHelperCamera. The helper's
        // culling mask of 0 means it draws no Futile layers; it hosts FutileRender and the audio
        // listener.
        GameObject cameraGO = helperCamGO.Clone();
        cameraGO.name = "FutileHelperCam";
        cameraGO.AddComponent<FutileRender>();
        cameraGO.transform.parent = camerasGO.transform;
        mHelperCamera = cameraGO.GetComponent<Camera>();
        mHelperCamera.cullingMask = 0;
        mHelperCamera.rect = new Rect(0.0001f,0,1,1);
        EnableCameraClearing(true);

        cameraGO.AddComponent<AudioListener>(); //if there's no audio listener, the editor shows a warning
        
        // GetNextCamera reads the FScissorRect from mCamera's object. Deactivating the object
        // keeps Unity from drawing this camera by itself; drawing happens through the explicit
        // mCamera.Render call in RenderPendingCamera.
        helperCamGO.AddComponent<FScissorRect>();
        helperCamGO.SetActive(false);

        // Needs both Screen and mCamera, so it runs only after both are set up.
        UpdateCameraPosition();

        //atlas and animation managers
        AtlasManager = new FAtlasManager();
        SpriteAnimManager = new FSpriteAnimManager();

        // The sepia global starts at 0; Render raises it to 1 only while a stage reports a sepia
        // node.
        Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0);
    }
      
    /// <summary>
    /// A stage not yet under Root gets HandleAddedToFutile; a stage already there is only
    /// unparented, so it moves without a second added callback. top appends it after the other
    /// children, otherwise it goes to index 0, which Render redraws first. Indices are rebuilt
    /// afterwards.
    /// </summary>
    public static void AddStage(FStage stageToAdd, bool top)
    {      
        if(Root == null) return;
        if(stageToAdd == null) return;
      
        if(stageToAdd.Parent != Root) stageToAdd.HandleAddedToFutile();
        else stageToAdd.Unparent();
      
        if(top) Root.AddChild(stageToAdd);
        else Root.AddChildAtIndex(stageToAdd, 0);
       
        UpdateStageIndicesAndStageList();
    }
  
    /// <summary>
    /// Calls the removal callback before detaching and marks Index -1, then renumbers the remaining
    /// stages.
    /// </summary>
    public static void RemoveStage(FStage stageToRemove)
    {      
        if(Root == null) return;
        if(stageToRemove == null) return;

        stageToRemove.HandleRemovedFromFutile();
        stageToRemove.Index = -1;
      
        Root.RemoveChild(stageToRemove);
        
        UpdateStageIndicesAndStageList();
    }

    /// <summary>
    /// Rebuilds mStages from Root's children in order, skipping non-stage nodes so Index counts
    /// stages only: children [stageA, plainNode, stageB] give A index 0 and B index 1.
    /// </summary>
    public static void UpdateStageIndicesAndStageList()
    {
        if(Root == null) return;

        mStages.Clear();
        int stageIndex = 0;

        for (int i = 0, len = Root.GetChildCount(); i < len; i++)        
        {            
            FNode node = Root.GetChildAt(i);
            if (node == null) continue;
            FStage stage = node as FStage;
            if (stage != null)
            {
                mStages.Add(stage);
                stage.Index = stageIndex;
                stageIndex++;
            }
        }

        mDepthChangeNeeded = true;
    }
    
    /// <summary>
    /// Linear search returning the first stage whose Name matches, or null.
    /// </summary>
    public static FStage GetStage(string name)
    {
      for(int i = mStages.Count, c = 0; c < i; c++)
      {
        FStage stage = mStages[c];
        if(stage.Name == name) return stage;
      }
      
      return null;
    }

    /// <summary>
    /// Forwards the texture update to each stage in list order.
    /// </summary>
    public static void HandleUpdateTextures()
    {
        for (int i = 0; i < mStages.Count; i++)
        {
            mStages[i].HandleUpdateTextures();
        }
    }

    //Convenient debug
    static StringBuilder sStringBuilder = new StringBuilder();
    /// <summary>
    /// Reuses one shared builder. Each list is printed from its last entry to its first, so the top
    /// collider comes first.
    /// </summary>
    public static string Dump()
    {
        sStringBuilder.Length = 0;
        sStringBuilder.AppendLine("FUTILE HOVER MODE\n");

        sStringBuilder.AppendFormat("   Hover Nodes: {0}\n", mHoverNodes.Count);
        for(int i = mHoverNodes.Count - 1; i >= 0; i--) { var n = mHoverNodes[i];
            string name = n.Name ?? "UNNAMED_NODE";
            string type = n.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type); }
        sStringBuilder.AppendLine("");
        
        sStringBuilder.AppendFormat("   Unblocked Hover Nodes: {0}\n", mUnblockedHoverNodes.Count);
        for(int i = mUnblockedHoverNodes.Count - 1; i >= 0; i--) { var n = mUnblockedHoverNodes[i];
            string name = n.Name ?? "UNNAMED_NODE";
            string type = n.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type); }
        sStringBuilder.AppendLine("");

        sStringBuilder.AppendFormat("   Colliders: {0}\n", mHoverColliders.Count);
        for(int i = mHoverColliders.Count - 1; i >= 0; i--) { var c = mHoverColliders[i];
            string name = c.Name ?? "UNNAMED_NODE";
            string type = c.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type); }

        return sStringBuilder.ToString();
    }

    //
    // FUTILE HOVER TRACKING
    //
    protected void DoFutileGraphWalk()
    {
        // Input map categories and all three hover lists are rebuilt from scratch every frame, so
        // they reflect only this frame's tree and mouse position. The walk runs even without a
        // mouse so categories are still collected.
        FInputManager.ClearInputMapCategoryStacks();

        mHoverNodes.Clear();
        mUnblockedHoverNodes.Clear();
        mHoverColliders.Clear();
        
        if(mRoot != null) RecurseNodeGraph(mRoot, Input.mousePresent, GetMousePosition());
    }

    /// <summary>
    /// Linear lookups in lists rebuilt each frame, so answers are only as current as the last
    /// Update.
    /// </summary>
    public static bool IsHoverNode(FNode n)
    {
        if (n == null) return false;

        return mHoverNodes.Contains(n);
    }

    public static bool IsUnblockedHoverNode(FNode n)
    {
        if (n == null) return false;

        return mUnblockedHoverNodes.Contains(n);
    }

    public static bool IsHoverCollider(FUICollider c)
    {
        if (c == null) return false;

        return mHoverColliders.Contains(c);
    }

    /// <summary>
    /// True only when c is the last hovered collider found by this frame's walk.
    /// </summary>
    public static bool IsTopHoverCollider(FUICollider c)
    {
        if (c == null) return false;

        FUICollider t = GetTopHoverCollider();
        if (t == null) return false;
        if (c != t) return false;

        return true;
    }

    public static FUICollider GetTopHoverCollider()
    {
        int numHoverColliders = mHoverColliders.Count;
        if (numHoverColliders > 0)
        {
            //List is constructed so the last collider is 'on top'
            return mHoverColliders[numHoverColliders - 1];
        }
        return null;
    }

    //This is the guts of the FUTILE mouse hover implementation.
    // It does a depth-first search of all objects in the futile tree, and creates
    // a list of all the FNodes that contain the mouse position.
    // It then tells the FInputManager about any input categories that matter.
    private void RecurseNodeGraph(FNode currentNode, bool mousePresent, Vector2 mousePos)
    {
        // Pre-order walk, parent before children in index order, so deeper and later nodes are
        // appended later. It does not check Visible, so hidden nodes can still add input
        // categories or hover entries. A category ID of -1 means none; an owner of -1 adds the
        // category for every player FInputManager lists.
        if (currentNode.RequiredInputMapCategoryID != -1)
        {
            foreach (var player in FInputManager.RewiredPlayers)
            {
                //Add the node's input map category for its owning player, or for every player if it has no owner
                if (currentNode.OwnerPlayerID == -1 ||
                    currentNode.OwnerPlayerID == player.PlayerID)
                {
                    player.AddInputMapCategoryToStack(currentNode.RequiredInputMapCategoryID);
                }
            }
        }

        //Add the node to the mouse contained nodes list if it contains the mouse point
        if (mousePresent && currentNode.ContainsPoint(mousePos))
        {
            mHoverNodes.Add(currentNode);

            FUICollider uiCollider = currentNode as FUICollider;
            if (uiCollider != null)
            {
                // Example: root, a collider panel and a label after it all contain the mouse;
                // hover nodes end as [root, panel, label] and unblocked nodes as [panel, label].
                mUnblockedHoverNodes.Clear();
                mHoverColliders.Add(uiCollider);
            }

            mUnblockedHoverNodes.Add(currentNode);
        }

        //For each child of the current node being inspected, call on it    
        int childCount = currentNode.GetChildCount();
        for (int i = 0; i < childCount; i++)
        {
             RecurseNodeGraph(currentNode.GetChildAt(i), mousePresent, mousePos);
        }
    }

    //
    // FUTILE UPDATE LOGIC
    //
    protected void Update()
    {
        // The graph walk runs before the update signals so their handlers see this frame's hover
        // state.
        UpdateGCCollect();

        DoFutileGraphWalk();

        Screen.Update();
        ProcessSignalUpdates();
    }

    /// <summary>
    /// Callback lists use AddUnique, so registering the same delegate twice keeps one entry.
    /// </summary>
    protected FFastList<System.Action> mSignalUpdateList = new FFastList<System.Action>();
    protected FFastList<System.Action> mSignalLateUpdateList = new FFastList<System.Action>();
    protected FFastList<Action<string>> mSignalKeyInputList = new FFastList<Action<string>>();
    protected List<FSingleTouchableInterface> mOrderedListForPage = new List<FSingleTouchableInterface>();
 
    /// <summary>
    /// EndEnumeration sits in finally so the list leaves enumeration even if a callback throws;
    /// null entries are skipped.
    /// </summary>
    private void ProcessSignalUpdates()
    {
        try
        {
            mSignalUpdateList.StartEnumeration();
            while (mSignalUpdateList.MoveNext())
            {
                var d = mSignalUpdateList.GetCurrent();
                if (d != null) d();
            }
        }
        finally { mSignalUpdateList.EndEnumeration(); }
    }

    /// <summary>
    /// Same pattern as ProcessSignalUpdates; called from Render after all stages' LateUpdate.
    /// </summary>
    private void ProcessSignalLateUpdates()
    {
        try
        {
            mSignalLateUpdateList.StartEnumeration();
            while (mSignalLateUpdateList.MoveNext())
            {
                var d = mSignalLateUpdateList.GetCurrent();
                if (d != null) d();
            }
        }
        finally { mSignalLateUpdateList.EndEnumeration(); }
    }

    //
    // FUTILE RENDER LOGIC
    //
    public void Render()
    {        
        // RenderCounter stamps layers with the frame they were drawn in.
        RenderCounter++;
        mIsFutileRenderingOuter = true;

        GOZValue = 0.9f * mCamera.farClipPlane;
        mSepiaUnderNode = null;
        // Searches from the last stage down, so the last stage that reports a sepia node wins.
        for (int i = mStages.Count - 1; i >= 0; i--)
        {
            mSepiaUnderNode = mStages[i].GetSepiaUnderNode();
            if (mSepiaUnderNode != null)
                break;
        }
        if (mSepiaUnderNode == null)
        {
            foreach (FUISepiaCameraHelper h in mSepiaCameraHelpers)
            {
                h.SepiaFactor = 0;
            }
        }
        else
        {
            // Layers queued while this is 1 are drawn with sepia; StartRedraw sets it to 0 once
            // the redraw reaches the sepia node, after flushing what was queued before it.
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 1);
            foreach (FUISepiaCameraHelper h in mSepiaCameraHelpers)
            {
                h.SepiaFactor = 1;
            }
        }

        mIsFutileRenderingDraw = true;
        mFirstCameraGotten = false;
        // HackTempororyLastStage is skipped here and redrawn after all others, so it draws last
        // whatever its index.
        for (int i = 0; i < mStages.Count; i++)
        {
            if (mStages[i] != HackTempororyLastStage)
            {
                mCurrentRenderStage = mStages[i];
                mCurrentRenderStage.Redraw(false, false, mDepthChangeNeeded);
            }
        }
        if (HackTempororyLastStage != null)
        {
            mCurrentRenderStage  = HackTempororyLastStage;
            mCurrentRenderStage.Redraw(false, false, mDepthChangeNeeded);
        }
        mIsFutileRenderingDraw = false;
        // Draws the layers queued since the last camera switch, which nothing else has flushed
        // yet.
        RenderPendingCamera();
        if (mSepiaUnderNode != null)
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0);
        mDepthChangeNeeded = false;

        //Iterate late updates
        for(int i = 0; i < mStages.Count; i++) {
          mStages[i].LateUpdate();
        }

        ProcessSignalLateUpdates();

        // If anything changed FFont.DF_GlobalCounter since the last Render, it is bumped once more
        // and recorded: from a recorded 5, a change to 6 leaves 7; an unchanged counter is left
        // alone.
        if (LastDFGlobalCounter != FFont.DF_GlobalCounter)
        {
            FFont.DF_GlobalCounter++;
            LastDFGlobalCounter = FFont.DF_GlobalCounter;
        }

        //check for unused layers to clean
        for(int i = 0; i < mStages.Count; i++)
        {
            // Lets each stage's renderer clean up layers that were not rendered.
            mStages[i].Renderer.CleanUnRenderedLayers();
        }
        
        //check for unloaded atlases
        List<FAtlas> killedAtlases = AtlasManager.UnloadUnusedAtlases();
        // Every stage's renderer drops its references to the unloaded atlases before any
        // collection runs.
        if(killedAtlases != null)
        {
            for(int i = 0; i < mStages.Count; i++)
            {
                mStages[i].Renderer.UnlinkAtlases(killedAtlases);
            }

            // With GCFix1 the collection is queued for 10 seconds later and run by UpdateGCCollect
            // instead of immediately.
            if (FConfigCore.GCFix1)
            {
                //Defer the collection so it doesn't stall the current frame.
                QueueGCCollect(false, 10);
            }
            else
            {
                FUtil.GCCollect();
            }


        }
        mIsFutileRenderingOuter = false;
    }

    private int LastDFGlobalCounter;


    /// <summary>
    /// Draws one batch: each queued layer goes onto the active layer, joins the world if needed,
    /// updates its mesh and is stamped with this frame. Atlases are flushed, the camera renders
    /// once, and the layers go back to the inactive layer so the next batch, with a different
    /// scissor, does not draw them again. The queue is then cleared; with an empty queue the camera
    /// still renders.
    /// </summary>
    protected static void RenderPendingCamera()
    {
        int curRenderCounter = RenderCounter;
        for (int i = 0; i < mCurrentCameraRenderLayers.Count; i++)
        {
            var r = mCurrentCameraRenderLayers[i];
            r.SetCameraLayer(cActiveCameraLayer);
            if (!r.IsActive()) { r.AddToWorld(); }
            r.UpdateLayerMeshIfNeeded();
            r.LastFrameRendered = curRenderCounter;
        }
        AtlasManager.Flush();
        mCamera.Render();
        for (int i = 0; i < mCurrentCameraRenderLayers.Count; i++)
        {
            mCurrentCameraRenderLayers[i].SetCameraLayer(cInactiveCameraLayer);
        }
        if (mCurrentCameraRenderLayers.Count > 0)
        {
            mCurrentCameraRenderLayers[mCurrentCameraRenderLayers.Count - 1].VirtualCloseFrame = RenderCounter;
        }
        mCurrentCameraRenderLayers.Clear();
    }

    //
    // Futile-used camera operations
    //
    //Just used internally for now so simple management is possible for the layers
    protected static List<FRenderLayer> mCurrentCameraRenderLayers = new List<FRenderLayer>();

    /// <summary>
    /// Gives each newly queued layer the depth just past the last queued layer and keeps the depth
    /// when the same layer is queued again. Last layer at depth 10 using 3 depths: a new layer gets
    /// 13, but a new layer already at 20 keeps 20 unless full-depth updates are on or it is a
    /// game-object layer with root motion. An empty queue gives depth 0.
    /// </summary>
    public static void AddCurrentCameraRenderLayer(FRenderLayer layer)
    {
        int depth = 0;

        int renderLayerCount = mCurrentCameraRenderLayers.Count;
        int layerDepter = layer.depth;
        if (renderLayerCount > 0)
        {
            var bottommost = mCurrentCameraRenderLayers[renderLayerCount - 1];
            var bottomDepth = bottommost.depth;
            var bottomDepthsUsed = bottommost.NumDepthsUsed;
            if (layer != bottommost)
            {
                depth = bottomDepth + bottomDepthsUsed;
                mCurrentCameraRenderLayers.Add(layer);
                if (bottommost != null)
                {
                    bottommost.VirtualCloseFrame = RenderCounter;
                }
            }
            else
            {
                depth = bottomDepth;
            }

            if (layerDepter >= bottomDepth + bottomDepthsUsed)
            {
                bool rootMotionGameObjectLayer = FNode.RootMotionEnabled && layer is FRenderLayerGameObjects;
                if (!FStage.DoFullDepthUpdate && !rootMotionGameObjectLayer) depth = layerDepter;
            }
        }
        else
        {
            mCurrentCameraRenderLayers.Add(layer);
        }
        if (layerDepter != depth)
        {
            layer.depth = depth;
        }
        layer.SortingDirty = false;
        layer.UpdateTextureIfNeeded();
        // Marks the layer sorted, refreshes its texture and publishes its batch index for
        // FRenderer.
        FRenderer.VirtualBatchIndex = layer.BatchIndex;
    }

    /// <summary>
    /// Removes the layer from the pending batch if queued; otherwise nothing happens.
    /// </summary>
    public static void RemoveCurrentCameraRenderLayer(FRenderLayer layer)
    {
        int idxToRemove = mCurrentCameraRenderLayers.IndexOf(layer);
        if (idxToRemove >= 0 && idxToRemove <= mCurrentCameraRenderLayers.Count)
        {
            mCurrentCameraRenderLayers.RemoveAt(idxToRemove);
        }
    }

    protected void OnApplicationQuit()
    {
        
    }

    //Unity can't handle this for Futile so Futile has to do it for itself
    protected void OnDestroy()
    {
        // Releases atlas resources and clears Instance so the static reference does not outlive
        // this object.
        if(AtlasManager != null)
        {
            AtlasManager.OnDestroy();
        }

        Instance = null;
    }

    /// <summary>
    /// Places the camera so the Screen origin maps to world zero. Origin 0.5 centres it at x 0;
    /// origin 0 on a 1920-pixel width with inverse scale 1 gives x 960, putting world x 0 at the
    /// left edge.
    /// </summary>
    public void UpdateCameraPosition()
    {
        float newSize = Screen.PixelHeight/2*DisplayScaleInverse;
      
        float newX = (Screen.OriginX - 0.5f)*-Screen.PixelWidth*DisplayScaleInverse;
        float newY = (Screen.OriginY - 0.5f)*-Screen.PixelHeight*DisplayScaleInverse; //camera.ScreenToWorldPoint correctly takes into account changed camera position
      
        Vector3 newPos = new Vector3(newX, newY, -10);
      
        mCamera.orthographicSize = newSize;
        mCamera.transform.position = newPos;
    }
    /// <summary>
    /// Clip rects in Futile screen units pushed by the clipped StartRedraw and popped by
    /// StopRedraw; the two flags tell the next unclipped StartRedraw to reset the scissor.
    /// </summary>
    protected static List<Rect> mClippingStack = new List<Rect>();
    protected static bool mJustClearedClipStack = false;
    protected static bool mJustPoppedClipStack = false;
    /// <summary>
    /// A stage here is redrawn after every other stage in Render.
    /// </summary>
    public static FStage HackTempororyLastStage = null;
    /// <summary>
    /// A HashSet, so adding a helper twice keeps one entry.
    /// </summary>
    protected static HashSet<FUISepiaCameraHelper> mSepiaCameraHelpers = new HashSet<FUISepiaCameraHelper>();
    /// <summary>
    /// Returns false with the full screen rect when nothing is clipped; otherwise returns true with
    /// the top rect.
    /// </summary>
    public static bool GetTopClippingRect(out Rect clippingRect)
    {
        clippingRect = new Rect(0, 0, Futile.Screen.Width, Futile.Screen.Height);
        if(mClippingStack != null && mClippingStack.Count>0)
        {
            Rect r = mClippingStack[(mClippingStack.Count - 1)];
            clippingRect.position = r.position;
            clippingRect.size = r.size;

            return true;
        }
        return false;
    }

    /// <summary>
    /// After a pop, a node with NestedClipping is re-scissored to the enclosing rect when nested
    /// clipping is on. Once the stack has emptied, the next call switches once to a full-screen
    /// batch. Example: StartRedraw with clip A, then StopRedraw(true), leaves the stack empty, so
    /// the next StartRedraw(n) starts a full-screen batch and clears the flag. Reaching the sepia
    /// node also forces a full-screen batch so earlier layers flush with sepia on.
    /// </summary>
    public static void StartRedraw(FNode node)
    {
        if (mJustPoppedClipStack && mClippingStack.Count > 0 && FConfigCore.NestedClippingEnabled)
        {
            Rect clippingRectParent;
            if (node.NestedClipping && Futile.GetTopClippingRect(out clippingRectParent))
            {
                Futile.GetNextCamera(clippingRectParent.min.x, clippingRectParent.min.y, clippingRectParent.max.x, clippingRectParent.max.y);
            }
            mJustPoppedClipStack = false;
        }
        if (mClippingStack.Count == 0 && mJustClearedClipStack)
        {
            Futile.GetNextCamera(0, 0, Futile.Screen.Width, Futile.Screen.Height);
            mJustClearedClipStack = false;
        }
        else if (node == Futile.mSepiaUnderNode)
        {
            Futile.GetNextCamera(0, 0, Futile.Screen.Width, Futile.Screen.Height);
        }
        if (node == mSepiaUnderNode)
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0);
    }

    public static bool mIsForceRendering = false;
    public static bool mIsFutileRenderingOuter = false;
    public static bool mIsFutileRenderingDraw = false;

    /// <summary>
    /// Flushes queued layers only inside the draw phase of Render; elsewhere it does nothing.
    /// </summary>
    public static void ForceRenderActiveNodes()
    {
        mIsForceRendering = true;
        if (mIsFutileRenderingDraw) RenderPendingCamera();
        mIsForceRendering = false;
    }

    public static string GetRenderStateString()
    {
        return string.Format("mIsForceRendering:{0} mIsFutileRenderingOuter:{1} mIsFutileRenderingDraw:{2}", mIsForceRendering, mIsFutileRenderingOuter, mIsFutileRenderingDraw);
    }

    /// <summary>
    /// Every call pushes a rect and must be matched by StopRedraw(true). The scissor is normalised
    /// to the screen: clip (100,50)-(500,250) on a 1000x500 screen gives (0.1,0.1,0.4,0.4). A node
    /// with a custom camera gets that scissor on its camera and the pending batch is flushed first.
    /// </summary>
    public static void StartRedraw(FNode node, float clipMinX, float clipMinY, float clipMaxX, float clipMaxY)
    {
        Rect clipRect = new Rect(clipMinX, clipMinY, clipMaxX - clipMinX, clipMaxY - clipMinY);
        mClippingStack.Add(clipRect);
        if (node.CustomCamera != null)
        {
            FScissorRect scissor = node.CustomCamera.gameObject.GetOrCreateComponent<FScissorRect>();
            scissor.scissorRect = new Rect(clipMinX / Screen.Width, clipMinY / Screen.Height, (clipMaxX - clipMinX) / Screen.Width, (clipMaxY - clipMinY) / Screen.Height);
            RenderPendingCamera();
            GetNextCamera(clipMinX, clipMinY, clipMaxX, clipMaxY);
        }
        else
        {
            GetNextCamera(clipMinX, clipMinY, clipMaxX, clipMaxY);
        }
        if (node == mSepiaUnderNode)
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0);
    }

    /// <summary>
    /// Pass true only after a matching clipped StartRedraw; on an empty stack RemoveAt(-1) throws.
    /// Popping to empty sets both reset flags for the next StartRedraw.
    /// </summary>
    public static void StopRedraw(bool popClipStack)
    {
        if (popClipStack)
        {
            mClippingStack.RemoveAt((mClippingStack.Count - 1));
            if (mClippingStack.Count == 0)
                mJustClearedClipStack = true;
            mJustPoppedClipStack = true;
        }
    }

    protected static bool mFirstCameraGotten = false; //this seems to be necessary since otherwise currentCameraRenderLayers doesn't get reset???

    /// <summary>
    /// The order matters: the stage's current layer is closed so later quads go to a new layer, the
    /// queued batch is drawn with the old scissor, and only then is the scissor set for the next
    /// batch. Setting it first would clip the previous batch with the new rect. mCurrentRenderStage
    /// must be set, and the same mCamera is always returned.
    /// </summary>
    public static Camera GetNextCamera(float clipMinX, float clipMinY, float clipMaxX, float clipMaxY)
    {
        if(!mFirstCameraGotten)
        {
            mFirstCameraGotten = true;
        }

        mCurrentRenderStage.Renderer.CloseCurrentLayer();

        RenderPendingCamera();

        mCamera.GetComponent<FScissorRect>().scissorRect = new Rect(clipMinX / Screen.Width, clipMinY / Screen.Height, (clipMaxX - clipMinX) / Screen.Width, (clipMaxY - clipMinY) / Screen.Height);

        return mCamera;
    }

    
    /// <summary>
    /// Returns early before Init creates the helper camera. Because enable is overwritten with
    /// false, the helper ends up with Depth clear flags for either argument.
    /// </summary>
    public static void EnableCameraClearing(bool enable)
    {
        if (mHelperCamera == null) return;
        enable = false; //In playmode, clearing the screen each frame is performed automatically
        if(enable) mHelperCamera.clearFlags = CameraClearFlags.Color;
        else mHelperCamera.clearFlags = CameraClearFlags.Depth;
    }

    public static Vector2 GlobalTouchToScreen(FTouch touch)
    {
        Vector2 pos = touch.Position;

        return GlobalPosToScreen(pos);
    }

    /// <summary>
    /// Converts Futile units to pixels: scale, then add the origin offset. With DisplayScale 2,
    /// origin 0.5 and 1920x1080, (10,-20) becomes (20,-40) plus (960,540), giving (980,500).
    /// </summary>
    public static Vector2 GlobalPosToScreen(Vector2 globalPos)
    {
        globalPos *= Futile.DisplayScale; // Screen.PixelWidth/Screen.Width;
        
        globalPos.x += Screen.OriginX*Screen.PixelWidth;
        globalPos.y += Screen.OriginY*Screen.PixelHeight;

        return globalPos;
    }

    public static Vector2 GlobalPosToScreen(FTouch touch)
    {
      Vector2 pos = touch.Position;

      return GlobalPosToScreen(pos);
    }

    //
    // Conversion helpers
    //
    public static Vector2 GetMousePosition()
    {
        //Adjust mouse position for an off-screen origin
        float displaySizeMult = 1 / (DisplayScale);
        // Inverse of GlobalPosToScreen: the mouse pixel (980,500) from that example becomes
        // (20,-40), then divided by 2 gives (10,-20).
        float xAdjust = -Screen.OriginX * Screen.PixelWidth;
        float yAdjust = -Screen.OriginY * Screen.PixelHeight;
        Vector3 mousePos = FUtil.mousePosition;

        return new Vector2((mousePos.x + xAdjust) * displaySizeMult, (mousePos.y + yAdjust) * displaySizeMult);
    }

    /// <summary>
    /// Returns a Futile position centred on the screen middle, ignoring Screen's origin; z is
    /// scaled along with x and y. A null camera gives zero.
    /// </summary>
    public static Vector3 WorldPositionToScreen(Camera camera, Vector3 position)
    {
        if(camera == null) return Vector3.zero;
        Vector3 result = camera.WorldToScreenPoint(position);
        result.x -= Futile.Screen.PixelWidth/2;
        result.y -= Futile.Screen.PixelHeight/2;
        result *= DisplayScaleInverse;
        return result;
    }
    //For default Futile stage, matches RGCamera to FCamera values
    public static Vector3 UIPositionToScreen(Vector3 position)
    {
        // Inverse of ScreenPositionToUI for a centred stage, with z forced to 0.
        Vector3 result = position;
        result *= DisplayScale;
        result.x += Futile.Screen.PixelWidth/2;
        result.y += Futile.Screen.PixelHeight/2;
        result.z = 0;
        return result;
    }

    //For default Futile stage, matches RGCamera to FCamera values
    public static Vector3 ScreenPositionToUI(Vector3 position)
    {
        Vector3 result = position;
        result.x -= Futile.Screen.PixelWidth/2;
        result.y -= Futile.Screen.PixelHeight/2;
        result *= DisplayScaleInverse;
        return result;
    }

    /// <summary>
    /// The node-local offset is turned into a global Futile position, then projected at the given
    /// distance from the world camera.
    /// </summary>
    public static Vector3 FNodePositionToWorldPosition(Camera worldCamera, FNode node, Vector2 nodeSpaceExtraOffset, float worldCameraDistance = 15f)
    {
        Vector2 uiScreenPos = node.LocalToGlobal(nodeSpaceExtraOffset);
        return ScreenToWorldPosition(worldCamera, uiScreenPos, worldCameraDistance);
    }

    /// <summary>
    /// position is in centred Futile units; z is set to distance after scaling, so the distance is
    /// not scaled. A null camera gives zero.
    /// </summary>
    public static Vector3 ScreenToWorldPosition(Camera camera, Vector3 position, float distance)
    {
        if(camera == null) return Vector3.zero;
        Vector3 result = position;
        result *= DisplayScale;
        result.x += Futile.Screen.PixelWidth/2;
        result.y += Futile.Screen.PixelHeight/2;
        result.z = distance;
        result = camera.ScreenToWorldPoint(result);             
        return result;
    }

    //
    // Focus System
    //
    public static bool IsFocusNode(FNode node)
    {
        if (node == null) { return false; }
        if (FocusNode == node) { return true; }
        return false;
    }

    public static bool SetFocusNode(FNode node)
    {
        // Null falls back to Root. Callbacks run only on a change, the old node losing focus
        // before the new one gains it, and the result is always true. FocusNode must be non-null,
        // which Awake ensures.
        if(node == null) { node = Root; }

        if (FocusNode != node)
        {
            FocusNode.OnLoseFocus();
            FocusNode = node;
            FocusNode.OnGetFocus();
        }

        return true;
    }

    public static bool ClearFocusNode()
    {
        // Root becomes the focus node without an OnGetFocus call.
        if(FocusNode != Root)
        {
            FocusNode.OnLoseFocus();
            FocusNode = Root;
        }
        return true;
    }

    //
    // Listeners to various futile events
    //
    public void AddSignalUpdate(System.Action d) { mSignalUpdateList.AddUnique(d); }
    public void RemoveSignalUpdate(System.Action d) { mSignalUpdateList.Remove(d); }
    public void AddSignalLateUpdate(System.Action d) { mSignalLateUpdateList.AddUnique(d); }
    public void RemoveSignalLateUpdate(System.Action d) { mSignalLateUpdateList.Remove(d); }

    public void AddSignalKeyInput(Action<string> d) { mSignalKeyInputList.AddUnique(d); }
    public void RemoveSignalKeyInput(Action<string> d) { mSignalKeyInputList.Remove(d); }

    public static void AddSepiaCameraHelper(FUISepiaCameraHelper helper)
    {
        mSepiaCameraHelpers.Add(helper);
    }

    public static void RemoveSepiaCameraHelper(FUISepiaCameraHelper helper)
    {
        mSepiaCameraHelpers.Remove(helper);
    }
    //
    // Render layer management
    //
    public void DestroyOldRenderLayers()
    {
        // Asks each stage's renderer to destroy its old layers, skipping null stages.
        for(int c = 0; c < mStages.Count; c++)
        {
            FStage stage = mStages[c];
            if(stage != null)
            {                
                stage.Renderer.DestroyOldLayers();
            }
        }
    }

    private static int mCollectCount = 0;
    private static float mNextCollectTime = 0;
    /// <summary>
    /// doubleCollect asks for two collections; otherwise at least one, without lowering a pending
    /// two. Each call resets the start time, so a later call pushes the first collection back.
    /// </summary>
    public static void QueueGCCollect(bool doubleCollect, float delay = 1)
    {
        if (doubleCollect)
            mCollectCount = 2;
        else
            mCollectCount = Math.Max(mCollectCount, 1);

        mNextCollectTime = Time.time + delay;
    }

    public static void UpdateGCCollect()
    {
        // Runs at most one collection per due time and spaces the next one a second later.
        // QueueGCCollect(true, 1) at time 5 collects once after time 6 and again about a second
        // later.
        if (mCollectCount > 0 && mNextCollectTime < Time.time)
        {
            mCollectCount--;
            mNextCollectTime = Time.time + 1.0f;
            FUtil.GCCollect();
        }
    }


   
    public static Vector3 ConvertTouchToScreenPos(FTouch touch)
    {
        return Futile.ConvertPosToScreenPos(touch.Position);
    }
    
    /// <summary>
    /// Same math as GlobalPosToScreen; the result converts to a Vector3 with z 0.
    /// </summary>
    public static Vector3 ConvertPosToScreenPos(Vector2 screenPoint)
    {
        screenPoint.x = screenPoint.x * Futile.DisplayScale + Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        screenPoint.y = screenPoint.y * Futile.DisplayScale + Futile.Screen.OriginY * Futile.Screen.PixelHeight;
        return screenPoint;
    }
  
    /// <summary>
    /// Incremented once per Render and used to stamp layers' LastFrameRendered and
    /// VirtualCloseFrame.
    /// </summary>
    public static int RenderCounter = 0;
    public void DumpRenderLayers()
    {
        var c = mStages.Count;        
        for(int i = 0; i < c; i++)
        {
            mStages[i].Renderer.DumpRenderLayers();
        }
    }
    public static bool AppInLowMemoryMode = false;

    /// <summary>
    /// Screen height is capped at 1500 only from above: height 1080 gives 0, 1290 gives 0.5, 1500
    /// or more gives 1, and heights below 1080 go negative.
    /// </summary>
    public static float GetHudAspectLerp() { return (Math.Min(1500, Futile.Screen.Height) - 1080) / (1500-1080f); }
}
