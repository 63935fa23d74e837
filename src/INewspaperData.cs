using System.Collections.Generic;
using UnityEngine;

/// <summary>The content of a newspaper page: picture, headline, body and bullet points.</summary>
public interface INewspaperData
{
    Sprite Image { get; }
    string Headline { get; }
    string Body { get; }
    IList<string> Bullets { get; }
}
