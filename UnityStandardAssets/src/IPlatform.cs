/*
 * Abstracts platform user handling: callbacks for sign-in and sign-out, an Init call, and async
 * lookup or selection of a user.
 */
using Rewired;
using System;
using System.Threading.Tasks;
using UnityEngine;

public interface IPlatform
{
    Action<IPlatformUser> OnUserSignedIn { get; set; }
    Action<IPlatformUser> OnUserSignedOut { get; set; }

    bool DisplayUserProfile { get; }
    void Init();

    Task<IPlatformUser> GetCurrentUserAsync();
    Task<IPlatformUser> SelectUserAsync();
    /// <summary>
    /// This overload passes the Rewired controller to pair with the selected user.
    /// </summary>
    Task<IPlatformUser> SelectUserAsync(Controller controllerToPair);
}
