/*
 * Shows the player's uniform texture in a RawImage, which stays fully transparent until the first
 * texture arrives. Start subscribes to profile changes and texture updates, then asks the profile
 * for a refresh. Each profile change asks again, and each delivered texture is shown at full
 * alpha.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UpdateUniformTexture : MonoBehaviour
{
	private RawImage _image;

	private void Awake()
	{
		this._image = base.GetComponent<RawImage>();
		this._image.color = this._image.color.WithAlpha(0.0f);
	}
	
	private void Start()
	{
		SingletonBehaviour<PlayerProfile>.Instance.onProfileChanged.AddListener(HandleProfileChanged);
        SingletonBehaviour<PlayerProfile>.Instance.onUniformTextureUpdated.AddListener(HandleUniformTextureUpdated);
		SingletonBehaviour<PlayerProfile>.Instance.RefreshUniformTexture();
	}

	private void OnDestroy()
	{
		// The profile may already be gone during teardown, so listeners are removed only if it
		// still exists.
		if(SingletonBehaviour<PlayerProfile>.HasInstance)
		{
			SingletonBehaviour<PlayerProfile>.Instance.onProfileChanged.RemoveListener(HandleProfileChanged);
			SingletonBehaviour<PlayerProfile>.Instance.onUniformTextureUpdated.RemoveListener(HandleUniformTextureUpdated);
		}
	}

	private void HandleProfileChanged()
	{
		SingletonBehaviour<PlayerProfile>.Instance.RefreshUniformTexture();
	}

	private void HandleUniformTextureUpdated(Texture texture)
	{
		this._image.texture = texture;
		this._image.color = this._image.color.WithAlpha(1.0f);
	}
}
