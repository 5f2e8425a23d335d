/*
 * Describes a guest or signed-in platform user, with an in-game name, storage and an async profile
 * picture.
 */
using System.Threading.Tasks;
using UnityEngine;

public interface IPlatformUser
{
    bool IsGuest { get; }

    bool IsSignedIn { get; }

    string InGameName { get; }

    IPlatformSave Storage { get; }

    Task<Texture2D> GetProfilePictureAsync(Vector2 requestedSize);
}
