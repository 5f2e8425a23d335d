using System.Threading.Tasks;
using Rewired;
using UnityEngine;

//Responsible for tracking who's signed into the game to which player,
//and taking care of some platform registration operations.
//-----------------------------------------------------------------------------
public class FUserManager {
    //Called if the single user changes.
    // (previousUser, nextUser)
    public static System.Action<IPlatformUser, IPlatformUser> OnSingleUserChanged;

    //Called if the coop user changes.
    // (previousUser, nextUser)
    public static System.Action<IPlatformUser, IPlatformUser> OnCoopUserChanged;

    //Called if some user's display information changes.
    // (changedUser)
    public static System.Action<IPlatformUser> OnDisplayInfoChanged;

    //Our first-joined local player. Typically, there can be only one of these at
    //a time. If the user signs out or backs out of the game this becomes null.
    public static IPlatformUser SingleUser { get; protected set; }

    //Our optional second-joined local player for coop. If they aren't using a
    //platform (localy or networked) manager, this will be null.
    public static IPlatformUser CoopUser { get; protected set; }

    //Hook up to the platform's sign out notifications
    //-------------------------------------------------------------------------
    public static void PreInit() {
        if (FApp.Platform == null) {
            return;
        }

        // The handler is attached once here; calling PreInit twice would make each sign-out be
        // handled twice.
        FApp.Platform.OnUserSignedOut += HandleUserSignedOut;
    }

    //Start up the manager
    //-------------------------------------------------------------------------
    public static void Init() {
        // Only reads the property, so any lazy platform setup runs now rather than on first use.
        _ = FApp.Platform;
    }

    //Make the initial user
    //-------------------------------------------------------------------------
    public static async Task ObtainInitialUserAsync() {
        if (FApp.Platform == null) {
            return;
        }

        //Use the current user by default
        IPlatformUser user = await FApp.Platform.GetCurrentUserAsync();

        //Call the promt if we don't have a current user
        if (user == null) {
            // Falls back to the platform's user picker only when nobody is signed in already; a
            // null result leaves SingleUser unset.
            user = await FApp.Platform.SelectUserAsync();
        }

        //Register the current user
        if (user != null) {
            RegisterSingleUser(user);
        }
    }

    //Sets the single user.
    //May trigger cascading events.
    //-------------------------------------------------------------------------
    public static void RegisterSingleUser(IPlatformUser user) {
        //No change?
        if (user == SingleUser) {
            return;
        }

        // Capture the old user before overwriting so listeners receive the (previous, next) pair.
        IPlatformUser previous = SingleUser;
        SingleUser = user;

        if (user != null) {
            // Storage is switched before the save state refresh and player data load, which read
            // from the platform save.
            FSaveFile.PlatformSave = user.Storage;
            FFateSaveGameManager.RefreshSaveDataState();
            FApp.PlayerData?.PreLoad();
            FApp.PlayerData?.Load();
        }
        else {
            // With no user, saves go to a discard sink, so nothing is written until someone signs
            // in again.
            FSaveFile.PlatformSave = new FPlatformSaveDiscard();
        }

        // Fired after all state is updated, so handlers see the new user and its save data already
        // in place.
        OnSingleUserChanged?.Invoke(previous, user);
    }

    //Sets the coop user.
    //May trigger cascading events.
    //-------------------------------------------------------------------------
    public static void RegisterCoopUser(IPlatformUser user) {
        //No change?
        if (user == CoopUser) {
            return;
        }

        IPlatformUser previous = CoopUser;
        CoopUser = user;

        OnCoopUserChanged?.Invoke(previous, user);
    }

    //Called when the join state changes, to start up coop if needed.
    //-------------------------------------------------------------------------
    protected static void HandleJoinStateChanged() {
        if (FApp.Platform == null) {
            return;
        }

        //Work out how far along coop is
        var playerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);

        //If we don't have a coop user but the player has joined, try 
        //to sign them into the game.
        if (CoopUser == null && playerB.IsJoined) {
            // Fire-and-forget: SelectCoopUserAsync is async void, so this returns before the user
            // is picked.
            SelectCoopUserAsync(ReInput.controllers.GetLastActiveController());
        }
    }

    //Select the coop user automatically
    //-------------------------------------------------------------------------
    protected static async void SelectCoopUserAsync(Controller controller) {
        // The game stays paused while the platform picker or failure dialog is open; every exit
        // path below resumes it.
        FApp.World?.RequestPauseGame(false);
        IPlatformUser user = await FApp.Platform.SelectUserAsync(controller);

        if (user == null) {
            await FApp.HUD.OpenOkDialogAsync(
                FLoc.GetString("User.SignInFailureTitle"),
                FLoc.GetString("User.SignInFailureMessage"));

            //Sign failed. Unjoin player B if needed.
            if (CoopUser == null) {
                // Player B is only unjoined when no coop user exists, so a running coop session is
                // not dropped by a failed re-prompt.
                FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB).Unjoin();
            }

            FApp.World?.RequestResumeGame();
            return;
        }

        //Coop never starts with the same user, period.
        if (user == SingleUser || user == CoopUser) {
            if (CoopUser == null) {
                FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB).Unjoin();
            }

            FApp.World?.RequestResumeGame();
            return;
        }

        RegisterCoopUser(user);
        FApp.World?.RequestResumeGame();
    }

    //Handle user sign out
    //-------------------------------------------------------------------------
    protected static void HandleUserSignedOut(IPlatformUser user) {
        //Unweave the cascade
        IPlatformUser previousCoopUser = CoopUser;
        // Both users are captured before clearing so each change event reports who left.
        IPlatformUser previousSingleUser = SingleUser;

        //Single-user quits the game and coop terminates
        if (user == SingleUser) {
            SingleUser = null;
            // Coop cannot outlive the main user, so both slots are cleared together.
            CoopUser = null;
            FSaveFile.PlatformSave = new FPlatformSaveDiscard();

            //Wrap up user lifetimes
            OnSingleUserChanged.Invoke(previousSingleUser, null);
            OnCoopUserChanged.Invoke(previousCoopUser, null);
        }
        //Coop user leaves and the session continues
        else if (user == CoopUser) {
            CoopUser = null;

            // Only the coop event fires here; the main user and its save target are untouched.
            OnCoopUserChanged?.Invoke(previousCoopUser, null);
        }
    }

    //Handle display info changes
    //-------------------------------------------------------------------------
    protected static void HandleDisplayInfoChanged(IPlatformUser user) {
        OnDisplayInfoChanged?.Invoke(user);
    }
}
