using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectSpriteByRank : MonoBehaviour, IUniformListener
{
    /// <summary>
    /// Indexed by the int value of Rank; a missing entry for a rank makes the lookup throw.
    /// </summary>
    [SerializeField, EnumIndexed(typeof(Rank))]
    private Sprite[] _sprites;

    private Image _image;

    private void Awake()
    {
        this._image = this.GetComponent<Image>();
    }

    /// <summary>
    /// Awake must run first so the Image is cached.
    /// </summary>
    public void RefreshUniform()
    {
        // Select the rank from the profile and index our list
        this._image.sprite = this._sprites[(int)SingletonBehaviour<PlayerProfile>.Instance.Rank];

        // Disable if null
        this.gameObject.SetActive(this._image.sprite != null);
    }
}
