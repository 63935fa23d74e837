/*
 * Looks sprites up by name for the timeline records. FindSprite rebuilds the name dictionary from
 * the serialized list whenever the counts differ, returns null for an empty name, and logs and
 * returns null for a name it does not know. AddSprite appends only new non-null sprites, so the
 * next lookup rebuilds the map.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu( fileName = "TimelineSpriteLibrary.asset" )]
public class TimelineSpriteLibrary : ScriptableObject
{
    /// <summary>
    /// Not serialized; built the first time it is needed.
    /// </summary>
    private Dictionary<string, Sprite> _map;

    [SerializeField]
    private List<Sprite> _sprites = new List<Sprite>();

    public Sprite FindSprite( string spriteName )
    {
        Validate();

        if ( string.IsNullOrEmpty( spriteName ) )
        {
            return null;
        }

        Sprite result = null;
        _map.TryGetValue( spriteName, out result );
        if ( result == null )
        {
            Debug.LogFormat( "<color=red>Can't find</color>: {0}", spriteName );
        }

        return result;
    }

    /// <summary>
    /// A rebuild starts only when the counts differ; with duplicate names the first sprite wins,
    /// and the map stays smaller than the list, so the rebuild repeats on each lookup.
    /// </summary>
    private void Validate()
    {
        if ( _map == null )
        {
            _map = new Dictionary<string, Sprite>();
        }

        if ( _map.Count == _sprites.Count )
        {
            return;
        }

        _map.Clear();
        for ( var i = 0; i < _sprites.Count; i++ )
        {
            if ( !_map.ContainsKey( _sprites[i].name ) )
            {
                _map.Add( _sprites[i].name, _sprites[i] );
            }
        }
    }

    public void AddSprite( Sprite addSprite )
    {
        if ( addSprite == null || _sprites.Contains( addSprite ) )
        {
            return;
        }

        _sprites.Add( addSprite );
    }
}
