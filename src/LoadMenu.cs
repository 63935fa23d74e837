/*
 * Lists the .sav files in SaveController.SavePath as toggle buttons, newest first, and lets the
 * player load or delete the chosen one. OnShow rebuilds the list and wires the select and delete
 * buttons. Clicking a file row reads the toggle group to find the selection, and the same check
 * enables or disables both action buttons. Deleting removes the file and rebuilds the list from
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LoadMenu : Dialog
{
	[SerializeField] private RectTransform _container = null;
	[SerializeField] private LoadButton _buttonPrefab = null;
	[SerializeField] private ToggleGroup _toggleGroup = null;
	[SerializeField] private Button _selectButton = null;
	[SerializeField] private Button _deleteButton = null;
	private List<LoadButton> _buttons = new List<LoadButton>();
	private LoadButton _currentSelection;

	public override void OnShow()
	{
		base.OnShow ();

		UpdateList();

		// Removing before adding keeps exactly one handler per button across repeated shows.
		_selectButton.onClick.RemoveListener(HandleSelectClicked);
		_selectButton.onClick.AddListener(HandleSelectClicked);
		_deleteButton.onClick.RemoveListener(HandleDeleteClicked);
		_deleteButton.onClick.AddListener(HandleDeleteClicked);
	}

	private void UpdateList()
	{
		// The old buttons are destroyed below, so an earlier selection would otherwise point at a
		// destroyed object.
		_currentSelection = null;
		// The prefab object is hidden so only the clones appear; each clone is activated after
		// setup.
		_buttonPrefab.gameObject.SetActive(false);
		_buttons.ForEach(b => Destroy(b.gameObject));
		_buttons.Clear();

		List<string> files = new List<string>();
		files.AddRange(Directory.GetFiles(SaveController.SavePath, "*.sav"));

		files.Sort((string a, string b) =>
		{
			// Comparing b to a sorts by creation time descending, so the newest save comes first.
			return File.GetCreationTime(b).CompareTo(File.GetCreationTime(a));
		});

		for (int index = 0; index < files.Count; index++)
		{
			LoadButton button = Instantiate(_buttonPrefab, _container);
			button.transform.localPosition = _buttonPrefab.transform.localPosition;
			button.transform.localRotation = _buttonPrefab.transform.localRotation;
			button.transform.localScale = _buttonPrefab.transform.localScale;

			button.onClicked.AddListener(HandleFileClicked);
			button.SetFile(files[index]);
			button.gameObject.SetActive(true);

			_buttons.Add(button);
		}

		UpdateSelection();
	}

	private void HandleDeleteClicked()
	{
		if (_currentSelection != null)
		{
			File.Delete(_currentSelection.FilePath);
			UpdateList();
		}
	}

	private void HandleSelectClicked()
	{
		if (_currentSelection != null)
		{
			SaveController.LoadGame(_currentSelection.FilePath);
		}
	}

	private void HandleFileClicked()
	{
		UpdateSelection();
	}

	private void UpdateSelection()
	{
		// The LoadButton must be on the same object as its Toggle. With several active toggles the
		// last one wins, and with none the previous selection stays.
		foreach (var toggle in _toggleGroup.ActiveToggles())
		{
			_currentSelection = toggle.GetComponent<LoadButton>();
		}

		_selectButton.interactable = _toggleGroup.AnyTogglesOn();
		_deleteButton.interactable = _toggleGroup.AnyTogglesOn();
	}

	public override void OnHide()
	{
		base.OnHide ();
	}
}
