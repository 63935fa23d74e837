/*
 * Static shortcuts that forward keyword calls to the KeywordRegistry on the GameManager instance.
 * Each call first checks GameManager.HasInstance, so with no manager the setters and delete do
 * nothing.
 */
using UnityEngine;

public static class Game
{
	/// <summary>
	/// The &amp;&amp; chain short-circuits, so Instance is only read once HasInstance is true.
	/// </summary>
	public static bool Exists { get { return GameManager.HasInstance && !GameManager.Instance.HasGameBeenQuit && GameManager.Instance.SceneExists; } }

	public static string ReplaceKeywords(string input)
	{
		if(GameManager.HasInstance)
		{
			return GameManager.Instance.KeywordRegistry.ReplaceKeywords(input);
		}
		else
		{
			// With no manager, the text comes back unchanged.
			return input;
		}
	}
	
	public static void DeleteKeyword(string key)
	{
		if(GameManager.HasInstance)
		{
			GameManager.Instance.KeywordRegistry.DeleteKeyword(key);
		}
	}

	public static void SetKeyword(string key, string value)
	{
		if(GameManager.HasInstance)
		{
			GameManager.Instance.KeywordRegistry.SetKeyword(key, value);
		}
	}
	
	public static void SetKeyword(string key, int value)
	{
		if(GameManager.HasInstance)
		{
			GameManager.Instance.KeywordRegistry.SetKeyword(key, value);
		}
	}

	public static void SetKeyword(string key, float value)
	{
		if(GameManager.HasInstance)
		{
			GameManager.Instance.KeywordRegistry.SetKeyword(key, value);
		}
	}
}
