/*
 * Shows the platform's single current user in a UI panel, with the in-game name and a profile
 * picture loaded asynchronously. The panel starts hidden; Start either fills it from the existing
 * user or waits for OnSingleUserChanged, and while shown it listens for display-info changes to
 * refresh that same user.
 */
using UnityEngine;
using UnityEngine.UI;

public class FRawPanelUser : MonoBehaviour {
	public Text UserName;
	public Image UserImage;
	public Image Background;

	protected IPlatformUser mUser;

	public void Start() {
		this.Hide();

		if(FUserManager.SingleUser == null) {
			FUserManager.OnSingleUserChanged += this.HandleUserChanged;
			return;
		}
		this.SetUser(FUserManager.SingleUser);
	}
	public void OnDestroy() {
		FUserManager.OnSingleUserChanged -= this.HandleUserChanged;
	}

	public void Show() {
		// If the platform does not display profiles the elements stay disabled, though SetUser
		// still writes the name.
		if(FApp.Platform == null || !FApp.Platform.DisplayUserProfile) {
			return;
		}
		if(this.UserName != null) {
			this.UserName.enabled = true;
		}
		if(this.UserImage != null) {
			this.UserImage.enabled = true;
		}
		if(this.Background != null) {
			this.Background.enabled = true;
		}
		// Removing before adding keeps a single subscription even when Show runs repeatedly.
		FUserManager.OnDisplayInfoChanged -= this.HandleUserDisplayInfoChanged;
		FUserManager.OnDisplayInfoChanged += this.HandleUserDisplayInfoChanged;
	}
	public void Hide() {
		if(this.UserName != null) {
			this.UserName.enabled = false;
		}
		if(this.UserImage != null) {
			this.UserImage.enabled = false;
		}
		if(this.Background != null) {
			this.Background.enabled = false;
		}
		FUserManager.OnDisplayInfoChanged -= this.HandleUserDisplayInfoChanged;
	}

	public void SetUser(IPlatformUser user) {
		if(user == null) {
			return;
		}
		this.mUser = user;
		this.Show();

		
		if(this.UserName != null) {
			this.UserName.text = user.InGameName;
		}

		this.LoadUserImageAsync(user);
	}

	#region Internal
	protected void HandleUserChanged(IPlatformUser a, IPlatformUser current) {
		this.SetUser(current);
	}
	protected async void LoadUserImageAsync(IPlatformUser user) {
		// The picture is requested at 64 by 64; the sprite covers the whole texture with its pivot
		// at the bottom-left corner.
		Texture2D image = await user.GetProfilePictureAsync(new Vector2(64, 64));
		if(image == null) {
			return;
		}
		if(this.UserImage != null) {
			Sprite sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), Vector2.zero);
			this.UserImage.sprite = sprite;
		}
	}
	protected void HandleUserDisplayInfoChanged(IPlatformUser user) {
		// Only events for the user currently shown are acted on.
		if(user == this.mUser) {
			this.SetUser(user);
		}
	}

	#endregion
}
