using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>Named values that game texts quote as {key}; ReplaceKeywords fills them in.</summary>
public class KeywordRegistry
{
    private readonly Dictionary<string, string> _keywords = new Dictionary<string, string>();

    public void SetKeyword(string key, string value)
    {
        _keywords[key] = value;
    }

    public void SetKeyword(string key, int value)
    {
        _keywords[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public void SetKeyword(string key, float value)
    {
        _keywords[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public void DeleteKeyword(string key)
    {
        _keywords.Remove(key);
    }

    // Replaces each {key} of a known keyword with its value; unknown ones stay as written.
    public string ReplaceKeywords(string input)
    {
        if (string.IsNullOrEmpty(input) || _keywords.Count == 0)
        {
            return input;
        }

        StringBuilder output = new StringBuilder(input);
        foreach (KeyValuePair<string, string> keyword in _keywords)
        {
            output.Replace("{" + keyword.Key + "}", keyword.Value);
        }

        return output.ToString();
    }
}
