/*
 * Newspaper page authored in the inspector, holding an image, headline, body text and bullet
 * lines, and exposed read-only through INewspaperData.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[CreateAssetMenu(menuName = "Insurgency/NewspaperData")]
public class NewspaperData : ScriptableObject, INewspaperData
{
    [SerializeField] Sprite _image;
    [SerializeField] string _headline;
    [SerializeField, TextArea] string _body;
    [SerializeField] List<string> _bullets;

    #region INewspaperData implementation

    public Sprite Image
    {
        get { return _image; }
    }

    public string Headline
    {
        get { return _headline; }
    }

    public string Body
    {
        get { return _body; }
    }

    public IList<string> Bullets
    {
        // Builds a new read-only view on each access, so callers cannot edit the asset's bullets,
        // although later changes to the list show through the view.
        get { return new ReadOnlyCollection<string>(_bullets); }
    }

    #endregion
}
