/*
 * Loads a Material Design icon texture. It first checks a static dictionary shared by all
 * instances, then a PNG under Library named by an MD5 hex of the icon's relative path, and
 * otherwise starts a download from the GitHub raw repository. Reading image polls that download.
 * When it finishes without error, the texture is kept and written to that file, so later instances
 * load it from disk. Callers must keep reading image or isDone until the texture is non-null.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class MaterialIcon
{
    WWW fetchOp = null;
    static Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
    Texture2D _image = null;
    string _pathHash = string.Empty;
    public MaterialIcon( string url )
    {
        _pathHash = Hash( url );
        if ( GetCache() || LoadFromFile() ) return;
        if ( _image == null )
            fetchOp = new WWW( "https://raw.githubusercontent.com/google/material-design-icons/master/" + url.Trim( new char[] { ' ', '/' } ) );
    }
    public MaterialIcon( string category, string name, bool doubleRes )
    {
        // For example, category "action", name "home" and doubleRes true give
        // "action/2x_web/home.png".
        string path = string.Format( "{0}/{1}x_web/{2}.png", category, doubleRes ? 2 : 1, name );
        _pathHash = Hash( path );
        if ( GetCache() || LoadFromFile() ) return;
        if( _image == null )
            fetchOp = new WWW( "https://raw.githubusercontent.com/google/material-design-icons/master/" + path.Trim( new char[] { ' ', '/' } ) );
    }
    public string Hash(string input)
    {
        var hash = new MD5CryptoServiceProvider().ComputeHash( ASCIIEncoding.ASCII.GetBytes( input ) );
        StringBuilder sb = new StringBuilder();
        for ( int i = 0; i < hash.Length; i++ )
        {
            // Each of the 16 MD5 bytes becomes two uppercase hex digits, giving a 32-character key
            // used for both the cache and the file name.
            sb.Append( hash[i].ToString( "X2" ) );
        }
        return sb.ToString();
    }
    string imagePath
    {
        get { return string.Format( "Library/_MI_{0}.png", _pathHash ); }
    }
    public Texture2D image
    {
        get
        {
            return ValidateImage();
        }
    }
    bool GetCache()
    {
        return _cache.TryGetValue( _pathHash, out _image ) && _image != null;
    }
    bool LoadFromFile()
    {
        if ( _image == null && File.Exists( imagePath ) )
        {
            // The 2x2 size is only a starting point; LoadImage resizes the texture to the decoded
            // PNG.
            _image = new Texture2D( 2, 2 );
            if ( _image.LoadImage( File.ReadAllBytes( imagePath ) ) )
            {
                // This is reached only after GetCache found no usable entry, and only decoded
                // images are stored.
                _cache.Add( _pathHash, _image );
            }
            else
            {
                _image = null;
            }
        }
        return _image != null;
    }
    Texture2D ValidateImage()
    {
        if( _image == null )
        {
            if ( _cache.TryGetValue( _pathHash, out _image ) )
            {
                fetchOp.Dispose();
                fetchOp = null;
            }
            else if ( fetchOp != null && fetchOp.isDone )
            {
                if ( string.IsNullOrEmpty( fetchOp.error ) )
                {
                    _image = fetchOp.textureNonReadable;
                    File.WriteAllBytes( imagePath, fetchOp.texture.EncodeToPNG() );
                }
                // The request is cleared even on error, so a failed download is not retried and
                // image stays null.
                fetchOp = null;
            }
        }
        return _image;
    }
    public GUIContent GetContent( string fallback )
    {
        if( image != null )
        {
            return new GUIContent( image );
        }
        return new GUIContent( fallback );
    }
    public bool isDone
    {
        get { return image != null; }
    }
}
