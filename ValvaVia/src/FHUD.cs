/*
 * Central UI controller: when the scene starts it creates one instance of each menu page, then
 * keeps a stack of open pages on the UI stage and offers helpers for dialogs, load screens,
 * effects and small widgets. Pages enter and leave through the push, pop and remove methods, which
 * change mPageStack and the stage's children together and then re-sync darkening and draw depth.
 * The last element of mPageStack is the top page: it receives the Escape key, and buttons reach it
 * through the delegate set in Awake. The dialog methods build an FPageOkDialog, wrap the caller's
 * callbacks with UI sounds and push the dialog; the async variants complete a Task from those same
 * callbacks. Start must have run before any push, because it creates the pages and fetches the UI
 * stage that pushed pages are parented to.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Rewired;
using System.Threading;
using System.Threading.Tasks;
using TorneVik;
using System.Linq;
using UnityEngine.SceneManagement;

public class FHUD : MonoBehaviour
{
    //Stages
    protected FStage mUIStage;
    /// <summary>
    /// Stage that every pushed page, toast, firework and rain effect is parented to; it is null
    /// until Start runs.
    /// </summary>
    public FStage UIStage { get { return mUIStage; } }
    protected FStage mDebugStage;
    protected bool mInitialized;
    /// <summary>
    /// Becomes true only at the end of Start, once the debug and UI pages exist and the resize
    /// listener is registered.
    /// </summary>
    public bool Initialized { get { return mInitialized; } }
    /// <summary>
    /// The single rain effect node shared by MakeItRain and StopRain; null when no rain has been
    /// created or after StopRain.
    /// </summary>
    protected FNode mRainFX;

    //UI Pages
    public FPageMainMenu PageMainMenu{get; set;}
    public FPagePause PagePause{get; set;}
    public FPageResolutionPicker PageResolutionPicker {get;set;}
    public FPageGenericError PageGenericError {get;set;}
    public FPageDebug PageDebug{get;set;}
    public FPageOptions PageOptions{get;set;}
    public FPagePregameOptions PagePregameOptions { get; set; }
    public FPageOptionsDebug PageOptionsDebug{get;set;}
    public FPageOptionsGraphics PageOptionsGraphics{get;set;}
    public FPageOptionsReset PageOptionsReset{get;set;}
    public FPageAbout PageAbout{get;set;}
    public FPageCredits PageCredits{get;set;}
    public FPageLoad PageLoad{get;set;}
    public FPageGameOver PageGameOver{get;set;}
    public FPageGameModeChooser PageGameModeChooser{get;set;}
    public FPageKeyboard PageKeyboard{get;set;}
    public FPageBugReport PageBugReport { get;set;}
    public FPageWorldMap PageWorldMap { get;set;}
    public FPageControllerLayout PageControllerLayout { get;set;}
    public FPageTrinketPicker PageTrinketPicker { get; set; }
    public FPageSaveSlotChooser PageSaveSlotChooser{ get; set; }

    // The focus for any open text entry field.
    public FInputHandlerInterface FocusForTextEntry { get; set; }

    //Page Stack
    protected List<FUIPage> mPageStack = new List<FUIPage>();
    /// <summary>
    /// The last list element is the top of the stack. Returns null for an empty stack, so callers
    /// such as HandleBackKey and CloseOkDialogs need no count check.
    /// </summary>
    public FUIPage TopPage
    {
        get{
            if(mPageStack != null && mPageStack.Count > 0)
            {
                return mPageStack[mPageStack.Count-1];
            }
            return null;
        }
    }
    /// <summary>
    /// True if the page is anywhere in the stack, not only on top.
    /// </summary>
    public bool PageOpen(FUIPage page){
      return mPageStack.Contains(page);
    }
    public List<FUIPage> PageStack { get { return mPageStack;} }
    public bool IsLoading { get { return mIsLoading;} }
    protected bool mIsLoading;

    //In game text state
    protected List<string> mShownDialogs = new List<string>();
    protected List<string> mClosedDialogs = new List<string>();
    protected List<string> mCompletedCameraMoves = new List<string>();
    public List<string> ShownDialogs {get{return mShownDialogs;} }
    public List<string> ClosedDialogs {get{return mClosedDialogs;} }
    public List<string> CompletedCameraMoves {get{return mCompletedCameraMoves;} }
    /// <summary>
    /// Per-player lists keyed by player id; GetRecallCharacters creates entries lazily and
    /// SetRecallCharacters replaces them.
    /// </summary>
    protected Dictionary<int,List<string>> mRecallCharacters = new Dictionary<int, List<string>>();

    //UI Properties
    public bool Landscape

    {
        get{
             return Futile.Screen.IsLandscape ;
        }
    }
    public bool Portrait
    {
        get{
            return Futile.Screen.IsPortrait;
        }
    }
    /// <summary>
    /// Each modifier check is true when the key on either side is held; the state is read from
    /// Unity's Input at the moment the property is read.
    /// </summary>
    public bool IsCommandDown{get{ return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);}}
    public bool IsShiftDown{get{ return Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift); }}
    public bool IsControlDown{get{return Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl);}}
    public bool IsAltDown{get{return Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt);}}

    //for smooth closed dialog recall
    public void ClearCharacterRecallsForAllPlayers()
    {
        // Drops every player's list. Lists already handed out by GetRecallCharacters stay with
        // their holders but are no longer stored here.
        mRecallCharacters.Clear();
    }

    #region main
    void Awake()
    {
        // Stays false until Start finishes, so Initialized reads false between Awake and Start.
        mInitialized = false;
        // Have to do it this way because futile ui doesn't know about this build's assembly.
        FUIButton.TopHudPage = GetTopPageAsNode;
    }

    /// <summary>
    /// Converts TopPage to a plain FNode so it fits the delegate type FUIButton.TopHudPage expects;
    /// returns null when no page is open.
    /// </summary>
    public FNode GetTopPageAsNode()
    {
        return TopPage;
    }

    //Awake gets called when the GO gets created, Start gets called when we're actually in scene
    void Start()
    {
        // The debug page (console and FPS display) goes on the Debug stage that FApp.Init adds,
        // with the FPS display hidden at first.
        mDebugStage = Futile.GetStage("Debug");
        // The debug page has to exist before ShowFPS runs, because ShowFPS does nothing while
        // PageDebug is null.
        CreateDebugPages();
        ShowFPS(false);

        // The UI stage is fetched before the pages are created, and the pages are only parented to
        // it later, when they are pushed.
        mUIStage = Futile.GetStage("UI");
        CreateUIPages();

        // Listen for resizes of the screen and reset the layout of the pages.
        Futile.Screen.AddSignalResize( RelayoutStackedPages );
        
        mInitialized = true;
    }

    /// <summary>
    /// Lays out pages from bottom to top. Only stacked pages are laid out; pages that are created
    /// but not pushed get laid out again when PushPage runs.
    /// </summary>
    public void RelayoutStackedPages() {        
        for( int i = 0; i < mPageStack.Count; i++ ) {
            mPageStack[i].LayoutPage();
        }
    }

    protected void CreateUIPages()
    {
        // Empties the stack before new page objects replace the old ones, so no stale page can
        // stay listed as open.
        mPageStack.Clear();

        // General menu pages
        PageMainMenu = new FPageMainMenu( "MainMenu" );
        PageLoad = new FPageLoad( "PageLoad" );
        PageGameOver = new FPageGameOver( "PageGameOver" );
        PageGameModeChooser = new FPageGameModeChooser( "PageGameModeChooser" );
        PageResolutionPicker = new FPageResolutionPicker( "ResolutionPicker" );
        PageGenericError = new FPageGenericError();

        // Pause menu & subpages
        PagePause = new FPagePause( "Pause" );
        PageOptions = new FPageOptions( "Options" );
        PagePregameOptions = new FPagePregameOptions( "PregameOptions" );
        PageOptionsDebug = new FPageOptionsDebug( "Debug" );
        PageOptionsGraphics = new FPageOptionsGraphics( "OptionsGraphics" );
        PageOptionsReset = new FPageOptionsReset( "Reset" );
        PageCredits = new FPageCredits( "Credits" );
        PageAbout = new FPageAbout( "PageAbout" );
        PageBugReport = new FPageBugReport( "PageBugReport" );
        PageKeyboard = new FPageKeyboard( );
        PageWorldMap = new FPageWorldMap( "PageWorldMap" );
        PageControllerLayout = new FPageControllerLayout( "PageControllerLayout" );
        PageTrinketPicker = new FPageTrinketPicker( "PageTrinketPicker" );
        // Pages are only constructed here; none of them is pushed or parented until a push method
        // is called.
        PageSaveSlotChooser = new FPageSaveSlotChooser("PageSaveSlotChooser");

        // The lambda reads PageKeyboard each time it is called, so a later reassignment of
        // PageKeyboard takes effect for app keyboard requests.
        Futile.Instance.OpenAppKeyboard = (onFinishCallback, keyboardOptions, text, placeholderText) => {
            PageKeyboard.OpenKeyboard( onFinishCallback, keyboardOptions, text, placeholderText );
        };


    }

    protected void CreateDebugPages()
    {
        // If FApp.Init did not add a "Debug" stage, no debug page and no debug input handlers are
        // created, and ShowFPS and the console setters do nothing.
        if(mDebugStage != null)
        {
            PageDebug = new FPageDebug( "Debug" );
            PageDebug.SetParent(mDebugStage);
            PageDebug.LayoutPage();

            // The backquote key (console) and the U key (hide HUD) are read by these root handlers.
            FApp.HighPriorityDebugInputHandler = new FHighPriorityDebugInputHandler();
            FInputManager.Instance.RegisterInputHandler(FApp.HighPriorityDebugInputHandler);
            FApp.LowPriorityDebugInputHandler = new FLowPriorityDebugInputHandler();
            FInputManager.Instance.RegisterInputHandler(FApp.LowPriorityDebugInputHandler);
        }
    }

    #endregion

    #region page stack

    /// <summary>
    /// Returns false for a null page, or for a page already in the stack unless alreadyInStackOk is
    /// set; in that case nothing is re-added or reordered, and with doTransition the page's
    /// transition is only forced to completion. A new page is appended as the top, laid out and
    /// then parented to the UI stage.
    /// </summary>
    public bool PushPage( FUIPage page, bool doTransition = true, bool alreadyInStackOk = false ){
        Futile.HackTempororyLastStage = null;
        if(page == null){return false;}
        if(mPageStack.Contains(page))
        {
            if(alreadyInStackOk)
            {
                // If it's already in the stack, then call this
                // to show the page properly.
                if (doTransition) {
                    page.ForceTransitionComplete();
                }

                // We succeeded at pushing the page!
                return true;
            }
            return false;
        }

        page.DoTransition = doTransition;
        mPageStack.Add(page);

        page.LayoutPage();

        page.SetParent(mUIStage);

        // Darkening and depth are recomputed from the new stack order each time, because the new
        // top page can change which lower pages are dimmed.
        SyncDarken();
        SyncPageDepths();
        return true;
    }

    /// <summary>
    /// Inserts the page below the current bottom page. With an empty stack there is nothing to
    /// insert under, so it falls back to a normal push that makes the page the only entry.
    /// </summary>
    public bool PushPageToBottom( FUIPage page, bool doTransition = true, bool alreadyInStackOk = false ){
        if(page == null){return false;}

        FUIPage oldBaseUI = null;
        if(mPageStack.Count > 0)
        {
            oldBaseUI = mPageStack[0];
        }
        if(oldBaseUI == null)
        {
            return PushPage(page, doTransition, alreadyInStackOk);
        }
        return PushPageUnder(page,oldBaseUI, doTransition);
    }
    /// <summary>
    /// Puts page directly below oldPage in both the list and the stage's children, so draw order
    /// matches stack order. Fails without changes if page is already stacked or oldPage is not. For
    /// example, with [A, B] and oldPage B the result is [A, page, B].
    /// </summary>
    public bool PushPageUnder(FUIPage page, FUIPage oldPage, bool doTransition = true)
    {
        if(page == null || oldPage == null){return false;}
        if(mPageStack.Contains(page)){return false;}
        if(!mPageStack.Contains(oldPage)){return false;}

        int index = mPageStack.IndexOf(oldPage);
        if(index < 0){return false;}

        page.DoTransition = doTransition;
        mPageStack.Insert(index,page);

        page.LayoutPage();
        mUIStage.AddChildBefore(page, oldPage);

        SyncDarken();
        SyncPageDepths();
        return true;
    }

    /// <summary>
    /// Without popDown only the top page can be popped. With popDown, every page above it is
    /// removed first, with no transitions. For example, popping A from [A, B, C] with popDown
    /// removes C, then B, then A, leaving an empty stack.
    /// </summary>
    public bool PopPage(FUIPage page, bool popDown = false)
    {
        if(page == null || !mPageStack.Contains(page)){return false;}

        if(!popDown && mPageStack[mPageStack.Count-1] != page)
        {
            return false;
        }

        // The contains check above guarantees the loop reaches page before the list runs out.
        while(mPageStack[mPageStack.Count-1] != page){
            var pageToRemove = mPageStack[mPageStack.Count-1];
            mPageStack.Remove(pageToRemove);
            mUIStage.RemoveChild(pageToRemove);
        }

        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);

        SyncDarken();
        SyncPageDepths();

        return true;
    }
    /// <summary>
    /// Removes a page from any position at once, with no transition and without touching the pages
    /// above or below it.
    /// </summary>
    public bool RemovePage(FUIPage page)
    {
        if(page == null || !mPageStack.Contains(page)){return false;}

        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);

        SyncDarken();
        SyncPageDepths();

        return true;
    }

    /// <summary>
    /// Walks down from the top and stops at page, which stays. With playTransition the pages above
    /// are only asked to transition out and are left in the list and on the stage here; without it
    /// they are removed at once.
    /// </summary>
    public bool RemovePagesOver(FUIPage page, bool playTransition)
    {
        if(page == null || !mPageStack.Contains(page)){return false;}

        for(int i = mPageStack.Count-1; i>=0; i--)
        {
            if(mPageStack[i] == page)
            {
                break;
            }
            else
            {
                if(playTransition)
                {
                    mPageStack[i].TransitionOut();
                }
                else
                {
                    mUIStage.RemoveChild(mPageStack[i]);
                    mPageStack.RemoveAt(i);
                }
            }
        }
        SyncDarken();
        SyncPageDepths();
        return true;
    }
    public bool RemovePagesUnder(FUIPage page, FUIPage ignorePage)
    {
        if(page == null || !mPageStack.Contains(page)){return false;}
        for(int i = 0; i < mPageStack.Count; i++)
        {
            if(mPageStack[i] == page)
            {
                break;
            }
            else
            {
                if(mPageStack[i] != ignorePage){
                    mUIStage.RemoveChild(mPageStack[i]);
                    mPageStack.RemoveAt(i);
                    // Steps the index back after RemoveAt, because the next page has shifted into
                    // slot i and would otherwise be skipped.
                    i--;
                }
            }
        }
        SyncPageDepths();
        return true;
    }

    public void RemoveAllUIPages()
    {
        // Removes pages from the top down and stops their transitions first, so no transition
        // keeps running on a detached page.
        while(mPageStack.Count > 0)
        {
            int index = mPageStack.Count-1;
            mPageStack[index].StopAllTransitions();
            mUIStage.RemoveChild(mPageStack[index]);
            mPageStack.RemoveAt(index);
        }
    }

    // Removes all the UI pages, but leaves a specified page.
    public void RemoveAllUIPagesExceptFor( FUIPage dontRemove ) {
        while( mPageStack.Count > 0 ) {
            int i = mPageStack.Count-1;
            if( mPageStack[i] == dontRemove ) {
                if( mPageStack.Count == 1 ) return; 
                else if( i > 0 )  i--;
            }
            mPageStack[i].StopAllTransitions();
            mUIStage.RemoveChild( mPageStack[i] );
            mPageStack.RemoveAt(i);
        }
    }

    public void RefreshPages()
    {
        // Refreshes from the top page down to the bottom.
        for(int i = mPageStack.Count-1; i >= 0; i--)
        {
            mPageStack[i].Refresh();
        }
    }

    /// <summary>
    /// Scans from the top down. Once a page with DarkenLower is seen, every page below it is
    /// darkened, while that page and all pages above it are undarkened. For example, in [A, B, C]
    /// with only B darkening lower, C and B stay bright and A is darkened.
    /// </summary>
    public void SyncDarken(){
        bool doNextDarken = false;
        for(int i = mPageStack.Count-1; i>=0; i--)
        {
            if(doNextDarken)
            {
                mPageStack[i].Darken();
            }else
            {
                mPageStack[i].UnDarken();
            }

            if(mPageStack[i].DarkenLower)
            {
                doNextDarken = true;
            }
        }
    }

    /// <summary>
    /// The top page gets depth 0 and each lower page one more. For example, three pages get depths
    /// 2, 1 and 0 from bottom to top.
    /// </summary>
    public void SyncPageDepths()
    {
        int stackCount = mPageStack.Count;
        for(int i = 0; i < stackCount; i++)
        {
            mPageStack[i].SetPageDepth(stackCount-(i+1));
        }
    }
    #endregion

    #region Dialogs
    /// <summary>
    /// First half of a two-step open: the picker is returned unpushed so the caller can fill it
    /// before calling FinishStringPicker.
    /// </summary>
    public FPageStringPicker StartStringPicker()
    {
        FPageStringPicker picker = new FPageStringPicker("StringPickerDialog");
        return picker;
    }
    /// <summary>
    /// Lays out the filled picker and pushes it as the top page with the default transition.
    /// </summary>
    public void FinishStringPicker(FPageStringPicker p)
    {
        p.LayoutPage();
        PushPage(p);
    }
    /// <summary>
    /// Both the OK button and the return key play the "UIYes" sound and escape plays "UIFail"; the
    /// sound plays even when the matching callback is null. The dialog is pushed immediately and
    /// returned so the caller can close it later.
    /// </summary>
    public FPageOkDialog OpenOkDialog(string titleText, string bodyText, System.Action okPress = null, System.Action returnPress = null, System.Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
    {
        System.Action callOk = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIYes");
            if(okPress != null){okPress();}
        };

        System.Action callReturn = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIYes");
            if(returnPress != null){ returnPress(); }
        };

        System.Action callEscape = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIFail");
            if(escapePress != null){ escapePress(); }
        };

        // Make a dialog and charge it up.
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText,bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"),FColorNames.Get("UI.ButtonBase"),"Button001.png", new Vector2(300,96),callOk, callReturn, callEscape);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;

        PushPage(dialog);
        return dialog;
    }
    /// <summary>
    /// Yes and return play "UIYes", while No and escape play "UIFail", each before the caller's
    /// callback. twoRows only chooses which button layout the dialog uses. By default the Android
    /// back button maps to button 1.
    /// </summary>
    public FPageOkDialog OpenYesNoDialog(string titleText, string bodyText, string yesText, System.Action yesPress, string noText, System.Action noPress, System.Action returnPress = null, System.Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1, bool twoRows=false)
    {
        System.Action callYes = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIYes");
            if(yesPress != null){ yesPress(); }
        };
        System.Action callReturn = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIYes");
            if(returnPress != null){ returnPress(); }
        };
        System.Action callNo = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIFail");
            if(noPress != null){ noPress(); }
        };
        System.Action callEscape = () =>
        {
            FApp.SoundManager?.PlaySoundSet("UIFail");
            if(escapePress != null){ escapePress(); }
        };
        // Make a dialog and charge it up.
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText,bodyText);
        if(!twoRows)
        {
            dialog.SetupDoubleButton(yesText,callYes,noText,callNo,callReturn,callEscape);
        }
        else
        {
            dialog.SetupDoubleButtonTwoRows(yesText,callYes,noText,callNo,callReturn,callEscape);
        }
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;

        PushPage(dialog);
        FFont.DF_GlobalCounter++;
        return dialog;
    }


    // Async version of OpenYesNoDialog. Await this to
    // get the user's confirmation.
    public Task<bool> OpenYesNoDialogAsync(string titleText, string bodyText,
        string yesText, string noText, CancellationToken? cancellationToken = null,
        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
         FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1,
         bool twoRows = false)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        System.Action callYesNo = () => {
            tcs.TrySetResult(true);
        };
        System.Action callCancel = () => {
            tcs.TrySetResult(false);
        };

        FPageOkDialog dialog = OpenYesNoDialog( titleText, bodyText, yesText, callYesNo,
            noText, callCancel, callYesNo, callCancel, transition, androidBackButton, twoRows);

        // If the this async operation gets canceled, then close this dialog.
        if (cancellationToken.HasValue) {
            // When the token is cancelled the dialog is closed and the task is cancelled, unless
            // an answer has already completed it. A token that is already cancelled runs this
            // callback right away, before the task is returned.
            cancellationToken.Value.Register(() => {
                dialog.Close();
                tcs.TrySetCanceled();
            });
        }
        return tcs.Task;
    }

    // Async version of OpenOkDialog. Await this to
    // get the user's confirmation.
    public Task OpenOkDialogAsync( string titleText, string bodyText,
         CancellationToken? cancellationToken = null,
         FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
         FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0) {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        System.Action callYesNo = () => {
            tcs.TrySetResult( true );
        };

        FPageOkDialog dialog = OpenOkDialog( titleText, bodyText, callYesNo, callYesNo, callYesNo, transition, androidBackButton );

        // If the this async operation gets canceled, then close this dialog.
        if( cancellationToken.HasValue ) {
            cancellationToken.Value.Register( () => {
                dialog.Close();
                tcs.TrySetCanceled();
            } );
        }
        return tcs.Task;
    }


    /// <summary>
    /// The caller's callbacks are passed to the button unwrapped, so no UI sound plays. Without
    /// cancelButton the button is hidden, user input is disabled and the Android back button does
    /// nothing, so only the code that opened the dialog can close it.
    /// </summary>
    public FPageOkDialog OpenWaitDialog(string titleText, string bodyText, System.Action cancelPress = null, System.Action returnPress = null, System.Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, bool cancelButton = true, bool spinner = true)
    {
        // Make a dialog and charge it up.
        FPageOkDialog dialog = new FPageOkDialog("WaitDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText,bodyText);
        dialog.SetupSingleButton(FLoc.GetString("CancelButton"),FColorNames.Get("UI.ButtonBase"),"Button001.png", new Vector2(300,96),cancelPress,returnPress,escapePress);
        if(!cancelButton)
        {
            dialog.SetButton0Visible(false);
            dialog.EnableUserInput(false);
        }
        dialog.Finish();
        dialog.TransitionStyle = transition;

        if(spinner)
        {
            dialog.TurnOnSpinner();
        }

        if(cancelButton)
        {
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        }
        else
        {
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        }

        PushPage(dialog);
        return dialog;
    }


    // Wait dialogs wait for a particular operation to complete,
    // and close when the task completes.
    public async Task OpenWaitDialogForAsync( string titleText, string bodyText, Task task ) {
        // This wait dialog has no cancel button. If the task throws, the dialog is still closed
        // and the await rethrows.
        FPageOkDialog dialog = OpenWaitDialog( titleText, bodyText, null, null, null, FUIPage.TransitionStyles.Fade, false );
        try {
            await task;
        } finally {
            dialog.Close();
        }
    }
    #endregion

    #region Generic GUI
    //for temporary debug gui elements
    void OnGUI()
    {}
    #endregion

    #region Menu Controllers

    /// <summary>
    /// Acts only when the requested visibility differs from OnStage. The state is applied before
    /// the push and again after it. Hiding uses PopPage without popDown, so it only closes the map
    /// when the map is the top page.
    /// </summary>
    public void ShowWorldMap( bool show, FPageWorldMap.eState state )
    {
        if(PageWorldMap == null) { return; }

        if(show && !PageWorldMap.OnStage)
        {
            PageWorldMap.HackSetState( state );
            PushPage(PageWorldMap);
            PageWorldMap.SetState(state);
        } else if(!show && PageWorldMap.OnStage)
        {
            PopPage(PageWorldMap);
        }
    }

    #endregion

    #region Update
    protected void Update()
    {
        HandleBackKey();
    }
    protected void HandleBackKey()
    {
        // Reacts when Escape is released, and only the top page is told about it; pages below
        // never see the back key.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            if(mPageStack != null)
            {
                if(mPageStack.Count > 0 && mPageStack[mPageStack.Count-1] != null)
                {
                    mPageStack[mPageStack.Count-1].HandleBackKey();
                }
            }
        }
    }
    #endregion

    // Given a node, figure out which page is responsible for this subtree.
    public FUIPage GetNearestAncestorPage( FNode node ) {
        while( node != null ) {
            if( node is FUIPage ) {
                return node as FUIPage;
            }
            node = node.Parent;
        }
        return null;
    }

    #region Playing DialogAction
    protected void TestACharacterDialogAction(float flt, string str)
    {
        Debug.Log("The inputs to the function are :  flt = " + flt + " and str = " + str);
    }
    #endregion


    #region CallBacks
    protected void TestFoo(int number){
        for(int i = mPageStack.Count-1; i>=0; i--)
        {
        }
    }
    protected void TestYes(int number){

    }
    protected void TestNo(int number){

    }
    #endregion

    #region debug

    /// <summary>
    /// Does nothing when the debug page was not created.
    /// </summary>
    public void ShowFPS(bool show){
        if(PageDebug != null)
        {
            PageDebug.ShowFPS(show);
        }
    }
    #endregion



    #region level_management
    /// <summary>
    /// A second request made while a load is running is dropped without calling either callback.
    /// The flag is set here, before the coroutine starts, so callers see IsLoading at once.
    /// </summary>
    public void LoadLevel(string mapName, Action onSuccess, Action onFailure, bool editorStart)
    {
        if(this.IsLoading == true){ return; }
        mIsLoading = true;
        StartCoroutine(LoadLevelInternal(mapName, onSuccess, onFailure, editorStart));
    }
    public void PushPagesAfterLoad(FGameStartData gameStartData, FUIPage page)
    {
    }
    protected IEnumerator LoadLevelInternal(string mapName, Action onSuccess, Action onFailure, bool editorStart)
    {
        // The load work waits one frame first, so it never runs inside the caller's frame.
        yield return null;

        //if the world object has not been loaded yet we need to load it
        bool ok = true;
        if(FApp.World == null)
        {
            // The world is only created when none exists; with an existing world, mapName is not
            // used.
            yield return StartCoroutine(FApp.CreateWorld(mapName));
        }
        if(!ok)
        {
            mIsLoading = false;
            if(onFailure != null){ onFailure(); }
            yield break;
        }

        // Set up some things that start off after a new level load.
        mShownDialogs.Clear();
        mClosedDialogs.Clear();
        mCompletedCameraMoves.Clear();

        var waitOneFrame = 1;

        if(onSuccess != null){ onSuccess(); }
        if (waitOneFrame == 0) { yield return null; }
        // IsLoading stays true while onSuccess runs, so a LoadLevel call made from inside
        // onSuccess is dropped.
        mIsLoading = false;
    }

    #endregion

    /// <summary>
    /// Screen coordinates are centered on the screen's middle and the edges count as on screen. For
    /// example, with a width of 1920 the half-width is 960, so x = 960 passes and x = 960.5 fails.
    /// </summary>
    public bool IsOnScreen(Vector2 point){
        if(point.x < -Futile.Screen.HalfWidth || point.x > Futile.Screen.HalfWidth){return false;}
        if(point.y < -Futile.Screen.HalfHeight || point.y > Futile.Screen.HalfHeight){return false;}
        return true;
    }


    public bool ShowMobileButtons()
    {
        bool ShowButtons = false;

        return ShowButtons;
    }

    #region VFX
    /// <summary>
    /// A named prefab is used when FCoreUtil.Valid accepts it; otherwise one of two built-in
    /// fireworks is chosen at random. The node draws at sortZ 1000, above most UI, and is given a
    /// 1.5 second lifespan.
    /// </summary>
    public void CreateFirework(Vector2 position, string prefab = "" )
    {
        FNode node = null;
        if ( FCoreUtil.Valid( prefab ) ) {
            node = new FGameObjectNode( prefab );
        } else if(FRandom.Generic.RangeInt(0,1) == 0)
        {
            node = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
        }else
        {
            node = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
        }
        node.sortZ = 1000f;

        node.Position = position;
        node.BeginLifespan(1.5f);
        node.SetParent(FApp.HUD.UIStage);
    }

    public FNode GetNodeByName(string name)
    {
        FNode returnedNode = null;


        return returnedNode;
    }
   
    /// <summary>
    /// Only one rain node exists at a time: while mRainFX is set, later calls return it unchanged
    /// and ignore their arguments. A duration of 0 or less sets no lifespan. With addToUIStage
    /// false the node is left unparented for the caller to place. It starts at the top center of
    /// the screen.
    /// </summary>
    public FNode MakeItRain( float duration = 30.0f, bool addToUIStage = true){
        if(mRainFX == null)
        {
            mRainFX = new FGameObjectNode("Prefabs/FXUI/FXDefeat");
            mRainFX.sortZ = 1000f;           
            Vector2 position  = new Vector2(0,Futile.Screen.HalfHeight);
            mRainFX.Position = position;
            if(duration > 0)
            {
                mRainFX.BeginLifespan(duration);
            }
            if(addToUIStage)
            {
                mRainFX.SetParent(UIStage);
            }
        }
        return mRainFX;
    }
    // Stop the rain
    public void StopRain()
    {
        // Clears the field after disposing, so the next MakeItRain builds a new node.
        if(mRainFX != null)
        {
            mRainFX.Unparent();
            mRainFX.Dispose();
            mRainFX = null;
        }
    }
    #endregion


    #region UI LOD FUNCTIONS
    public void UpdateUnitUINodes()
    { }
    #endregion

    #region modding feature
    /// <summary>
    /// Sets both the stored ConsoleAlpha and the node's Alpha, so the console changes at once as
    /// well as keeping the value.
    /// </summary>
    public void SetConsoleAlpha(float v)
    {
        if(PageDebug != null && PageDebug.Console != null)
        {
            PageDebug.Console.ConsoleAlpha = v;
            PageDebug.Console.Alpha = v;
        }
    }
    /// <summary>
    /// v is a fraction of screen height. For example, v = 0.5 on a 1080-pixel-high screen gives a
    /// full-width console 540 high, docked to the bottom-left of the debug page.
    /// </summary>
    public void SetConsoleHeight(float v)
    {
        if(PageDebug != null && PageDebug.Console != null)
        {
            PageDebug.Console.ConsoleHeight = v;
            PageDebug.Console.Size = new Vector2(Futile.Screen.Width, Futile.Screen.Height*v);
            PageDebug.Console.DockInside(PageDebug, FNode.InnerDock.BottomLeft, PageDebug.Console.Size, 0, 0);
        }
    }
    #endregion

    #region tutorial functions
    #endregion

    /// <summary>
    /// Ranks 0 to 4 each have a color; any other rank, negative ones included, gets gray.
    /// </summary>
    public static Color GetRankMedalColor(int rank)
    {
        switch(rank)
        {
            case 0: return FUtil.ColorFromHex("00fd1e");
            case 1: return FUtil.ColorFromHex("00f4fd");
            case 2: return FUtil.ColorFromHex("fde800");
            case 3: return FUtil.ColorFromHex("e800fd");
            case 4: return FUtil.ColorFromHex("fd8f00");
        }
        return FUtil.ColorFromHex("888888"); // gray
    }
    /// <summary>
    /// Ranks 0 to 4 map to Rank01 through Rank05; any other rank reuses the rank 0 icon.
    /// </summary>
    public static string GetRankMedalIcon(int rank)
    {
        switch(rank)
        {
            case 0: return "Rank01.png";
            case 1: return "Rank02.png";
            case 2: return "Rank03.png";
            case 3: return "Rank04.png";
            case 4: return "Rank05.png";
        }
        return "Rank01.png";
    }

    /// <summary>
    /// Values 0 to 4 map to increasing rarity; any other value gets the same white as 0.
    /// </summary>
    public static Color GetRarityColor(int v)
    {
        switch(v)
        {
            case 0: return FUtil.ColorFromHex("ffffff"); //white (Common)
            case 1: return FUtil.ColorFromHex("00ed0b"); //green (Uncommon)
            case 2: return FUtil.ColorFromHex("2a69c6"); //blue (Rare)
            case 3: return FUtil.ColorFromHex("dc57fb"); //purple (Epic)
            case 4: return FUtil.ColorFromHex("f19110"); //orange (Legendary)
        }
        return FUtil.ColorFromHex("ffffff"); //white (Common)
    }

    // Returns true if input might be going to a textfield somewhere, so we
    // know not to send certain inputs to the app or to the controlled character.
    public bool IsTextEntryOn() {
        // Only the world page and the bug report page are checked; a text field on any other page
        // is not reported.
        if(FApp.PageWorld != null && FApp.PageWorld.IsTextEntryOn()) {
            return true;
        }
        if(PageBugReport != null && PageBugReport.IsTextEntryOn()) {
            return true;
        }

        return false;
    }


    /// <summary>
    /// alreadyInStackOk is true, so calling this while the load page is already shown updates its
    /// texts and callback without stacking it twice. CoroutineToWaitFor is not touched here and
    /// keeps whatever value an earlier call set.
    /// </summary>
    public void ShowLoadScreen( string title, string body, bool doTransition, Action onFullyVisible = null ) {
        if( PageLoad == null ) return;

        // Send the setup info to the page
        PageLoad.Title = title;
        PageLoad.Body = body;
        PageLoad.OnFullyVisible = onFullyVisible;
        PageLoad.TurnOffCancelButton();

        PushPage( PageLoad, doTransition, true );
    }
    /// <summary>
    /// Clears OnFullyVisible, so only the coroutine is handed to the load page, and, as in the
    /// other overload, the cancel button is turned off.
    /// </summary>
    public void ShowLoadScreen( string title, string body, bool doTransition, IEnumerator coroutineToWaitFor ) {
        if( PageLoad == null ) return;

        // Send the setup info to the page
        PageLoad.Title = title;
        PageLoad.Body = body;
        PageLoad.OnFullyVisible = null;
        PageLoad.CoroutineToWaitFor = coroutineToWaitFor;
        PageLoad.TurnOffCancelButton();

        PushPage( PageLoad, doTransition, true );
    }

    /// <summary>
    /// Pops dialogs off the top until a page that is not an FPageOkDialog is on top or the stack is
    /// empty. Wait dialogs are also FPageOkDialog instances, so they are closed too.
    /// </summary>
    public void CloseOkDialogs() {
        while( TopPage != null && TopPage is FPageOkDialog ) {
            PopPage( TopPage );
        }
    }

    #region SPAWN PRESENT MECHANICS
    #endregion

    #region UI HELPERS

    // Creates a new label, pulling from the label pool.
    public FLabel AllocateNewLabel( string name ) {
        // A new label is built on each call; the text is always the localized "NewExclamation",
        // right and bottom justified and tilted by -5 degrees.
        FLabel result;

        result = new FLabel( name, "DefaultStyle", FLoc.GetString("NewExclamation"),
            48.0f, true, true /* anchored */, false );
        result.Justify( FNode.Sides.Right, FNode.Sides.Bottom );
        result.Color = FColorNames.Get( "UIBetterStat" );
        result.Rotation = -5.0f;
        return result;
    }

    // Creates a sprite & label to represent that there's a new thing in here.
    public void AllocateNewCount(string name, out FLabel label, out FSprite sprite ) {
        // The label is a child of the sprite and fills it, so the caller positions only the
        // sprite. The label starts empty and the count text is left for the caller to set.
        sprite = new FSprite(name + ".Background", "NewCountBackground.png");

        label = new FLabel(name + ".Label", "DefaultStyle", "", 36, true, true, false);
        label.ShrinkToFitContainer( false );

        label.SetParent(sprite);
        label.ExpandToFill(sprite, 0, 0);
    }


    // Allocates a new button using a text label, pulling from text label & styles pools.
    public FUIButton AllocateTextButton( string stringId, Action<FUIButton> onRelease ) {
        // Shortcut with no tab, escape or enter handlers and no focus.
        return AllocateTextButton( stringId, onRelease, null, null, null, false );
    }

    public FUIButton AllocateTextButton( string stringId, Action<FUIButton> onRelease,
        System.Action<FNode, string, bool> onTab, System.Action<FNode, string> onEscape, System.Action<FNode, string> onEnter,
        bool wantsFocus ) {
        // Every button from this helper uses "Button001.png" for the focused, unfocused and base
        // background, so focus does not change the sprite.
        FUIButton result = new FUIButton( "BladeButton." + stringId );

        result.SetBackground( "Button001.png" );
        result.FocusBackgroundSprite = "Button001.png";
        result.NonFocusBackgroundSprite = "Button001.png";
        result.SetForegroundColor( FColorNames.Get( "UI.Emphasis" ) );
        result.SetLabelColor( FColorNames.Get( "UI.Emphasis" ) );

        if( onRelease != null ) {
            result.AddHandleRelease( onRelease );
        }

        result.WantsFocus = wantsFocus;

        string label = FLoc.GetString( stringId, true );
        // Falls back to the raw string id when localization gives null or empty. For example, an
        // unknown id "Play" shows as "Play".
        string text = string.IsNullOrEmpty( label ) ? stringId : label;
        result.SetText( text, "DefaultStyle", 36, 0 );

        return result;
    }

    /// <summary>
    /// Builds the action but does not attach it; the caller must add it to a node. One cycle is two
    /// quick scale pulses to 1.1 and back, then a 0.5 second pause, 0.98 seconds in all.
    /// </summary>
    public FEntityActionRepeat CreateRepeatButtonBounceAction() {
        FEntityActionRepeat repeat = new FEntityActionRepeat(-1,
            new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, GoEaseType.QuadInOut),
                new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1.0f, GoEaseType.QuadInOut),
                new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, GoEaseType.QuadInOut),
                new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1.0f, GoEaseType.QuadInOut),
                new FEntityActionDelay(0.5f)
                )
            );
        return repeat;
    }

    /// <summary>
    /// The total duration is split over two tweens per punch. For example, duration 1 with 2
    /// punches gives four tweens of 0.25 seconds each. The base scale is read once here, so every
    /// punch returns to the scale the node had when this was called.
    /// </summary>
    public FEntityAction CreateAndAddPunchScaleAction(FNode node, float amount, float duration, int numberPunches = 1) {
        float baseScale = node.Scale;


        duration = duration / (2 * numberPunches);
        FEntityActionSequence seq = new FEntityActionSequence();
        for (int punchCount = 0; punchCount < numberPunches; punchCount++) {
            seq.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", baseScale + amount, GoEaseType.BounceOut));
            seq.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", baseScale, GoEaseType.SineOut));
        }
        node.AddAction(seq);
        return seq;
    }

    /// <summary>
    /// Works like the scale punch, but each punch moves to its own random offset within plus or
    /// minus amount on each axis before easing back to the starting position.
    /// </summary>
    public FEntityAction CreateAndAddPunchPositionAction(FNode node, float amount, float duration, int numberPunches = 1) {
        Vector2 basePos = node.Position;

        duration = duration / (2 * numberPunches);
        FEntityActionSequence seq = new FEntityActionSequence();
        for (int punchCount = 0; punchCount < numberPunches; punchCount++) {
            seq.AddAction(new FEntityActionTweenPropertyToVector2(duration, "Position", basePos + new Vector2(FRandom.Generic.RangeFloat(-amount, amount), FRandom.Generic.RangeFloat(-amount, amount)), GoEaseType.BounceOut));
            seq.AddAction(new FEntityActionTweenPropertyToVector2(duration, "Position", basePos, GoEaseType.ElasticOut));
        }

        node.AddAction(seq);
        return seq;
    }

    // Check for the ability to modify account settings.
    public bool CanModifyAccountSettings(bool showDialog = true) {
        return true;
    }

    /// <summary>
    /// Grabs the protounit to animate it using game object trees
    /// </summary>
    public FGameObjectNode Spawn3DAnimatedNode(FProtoUnit protoUnit, string animDefName, Vector3 offset, Vector3 direction, Vector3 scale) {
        // Returns null when the unit is missing or the animation name does not resolve to an index
        // of 0 or more.
        if (protoUnit == null) {
            return null;
        }

        int animIndex = FAnimDefManager.GetAnimTypeID(animDefName);
        if (animIndex < 0) {
            return null;
        }

        // The tree is built at the origin; offset is then added to the built position, and the
        // forward direction and scale are set on the resulting game object.
        FGOTreeInstance fgoInstance = FGOTreeManager.Build(protoUnit.Name, null, FRandom.Generic, Vector3.zero, animIndex);
        FGameObjectNode node = new FGameObjectNode(fgoInstance.Base, false, fgoInstance.BasePrefab);

        if (node != null) {
            node.GameObj.transform.forward = direction;
            node.GameObj.transform.position += offset;
            node.GameObj.transform.localScale = scale;
        }
        return node;
    }

    /// <summary>
    /// Show's a toast(node that fades out) on top of the UI Stage, using the UIToast font and centered.
    /// </summary>
    /// <param name="text">Text.</param>
    public void ShowToast( string text ) {
        // The toast is parented and centered on the UI stage but is not part of the page stack, so
        // page pushes and pops do not affect it.
        FNodeToast toast = new FNodeToast( text );
        toast.SetParent( mUIStage );
        toast.DockInside( mUIStage, FNode.InnerDock.Center, FNodeToast.cDialogSize, FNodeToast.cDialogOffset );
        toast.Show();
    }

    public List<string> GetRecallCharacters(int playerID)
    {
        // A missing player gets a new empty list that is stored before it is returned, so changes
        // the caller makes to it persist.
        if(mRecallCharacters.ContainsKey(playerID))
        {
            return mRecallCharacters[playerID];
        }
        List<string> characters = new List<string>();
        mRecallCharacters.Add(playerID,characters);
        return characters;
    }
    /// <summary>
    /// Stores the caller's list itself, replacing any list held for that player.
    /// </summary>
    public void SetRecallCharacters(int playerID, List<string> recallCharacters)
    {
        if(mRecallCharacters.ContainsKey(playerID))
        {
            mRecallCharacters[playerID] = recallCharacters;
        }
        else
        {
            mRecallCharacters.Add(playerID,recallCharacters);
        }
    }

    public string GetDifficultyText()
    {
        // Builds the localization key from the difficulty level's name; returns an empty string
        // when there is no player meta.
        if(FApp.PlayerMeta != null) {
            var dl = FApp.PlayerMeta.GetDifficultyLevel();
            return FLoc.GetString( "Game.Difficulty." + dl.ToString() );
        }
        return "";
    }

    public Task<FPageSaveSlotChooser.Slot> SelectSaveSlotAsync()
    {
        // Reset the last query task and then reset the last answer.
        PageSaveSlotChooser.Reset();

        // Reset runs before the push, so the Task read next belongs to this selection and not to
        // an earlier one.
        PushPage(PageSaveSlotChooser);

        return PageSaveSlotChooser.Task;
    }

    #endregion
}
