/*
 * One row in the load list: it shows a save file's name, turn and last write time, and raises
 * onClicked when clicked.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class LoadButton : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private Text _text = null;
	[SerializeField] private Text _time = null;
	[SerializeField] private Text _turn = null;

	private string _filePath;

	public UnityEvent onClicked;
	
	public string FilePath => _filePath;

	public void SetFile(string filename)
	{
		_filePath = filename;

		// The cleaned name is split at '-'. A name "Alpha-12" shows "Alpha" and "Turn: 12". Parts
		// after the second are ignored, and with no '-' the turn text is left unchanged.
		string text = SaveController.DesanitizePathName(Path.GetFileNameWithoutExtension(filename)).Replace("Scene", string.Empty);
		string[] texts = text.Split('-');

		if (texts.Length > 0)
		{
			_text.text = texts[0].Trim();
		}

		if (texts.Length > 1)
		{
			_turn.text = "Turn: " + texts[1].Trim();
		}

		// Uses the file's local last-write time, formatted as month/day/year with a 24-hour clock.
		_time.text = File.GetLastWriteTime(_filePath).ToString("MM/dd/yy HH:mm:ss");
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (onClicked != null)
		{
			onClicked.Invoke();
		}
	}
}
