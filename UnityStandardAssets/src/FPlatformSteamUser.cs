/*
 * Represents the signed-in Steam user. The user holds its Steam id and a Steam-backed save store.
 * Sign-in state and display name are read live from the Steam client. The profile picture is
 * fetched from Steam friends in one of three sizes and copied into a new texture.
 */
using UnityEngine;
using System.Threading.Tasks;

using Steamworks;
using Steamworks.Data;

public class FPlatformSteamUser : IPlatformUser
{
    public ulong SteamId { get; protected set; }
	public bool IsGuest { get; }
    public bool IsSignedIn { get { return SteamClient.IsValid; } }
    public string InGameName { get { return SteamClient.IsValid ? SteamClient.Name : ""; } }
    public IPlatformSave Storage { get; protected set; }

    public FPlatformSteamUser(ulong id)
    {
        SteamId = id;
        Storage = new FPlatformSteamSave();
    }

    /// <summary>
    /// The requested width picks the avatar size. 32 or less gives small, above 32 up to 64 gives
    /// medium, and anything larger gives large; for example, a width of 48 gets the medium avatar.
    /// The height is ignored.
    /// </summary>
    public async Task<Texture2D> GetProfilePictureAsync(Vector2 requestedSize)
    {
        Image? avatar = null; 

        if (requestedSize.x <= 32)
            avatar = await SteamFriends.GetSmallAvatarAsync((SteamId)SteamId);
        else if(requestedSize.x > 32 && requestedSize.x <= 64)
            avatar = await SteamFriends.GetMediumAvatarAsync((SteamId)SteamId);
        else
            avatar = await SteamFriends.GetLargeAvatarAsync((SteamId)SteamId);

        // Returns null when Steam has no avatar for this id.
        if (!avatar.HasValue || avatar == null)
            return null;

        var image = avatar.Value;
        // The texture takes the avatar's width and height, and then the avatar bytes are loaded
        // into it.
        var texture = new Texture2D((int)image.Width, (int)image.Height);
        texture.LoadImage(image.Data);

        return texture;
    }
}
