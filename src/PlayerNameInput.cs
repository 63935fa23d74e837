/*
 * Keeps an InputField in step with the PlayerProfile surname: profile changes rewrite the field,
 * and finished edits call SetSurname. Listeners are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameInput : MonoBehaviour
{
	[SerializeField] private bool _uppercase = false;
	private InputField _input;

	private void Awake()
	{
		_input = GetComponent<InputField>();
	}

	private void OnEnable()
	{
		if (SingletonBehaviour<PlayerProfile>.HasInstance)
		{
			SingletonBehaviour<PlayerProfile>.Instance.onProfileChanged.AddListener(OnProfileChanged);
			// Refreshes at once so the field shows the current surname before any change event
			// arrives.
			OnProfileChanged();
		}

		_input.onEndEdit.RemoveListener(OnEndEdit);
		_input.onEndEdit.AddListener(OnEndEdit);
	}

	private void OnDisable()
	{
		_input.onEndEdit.RemoveListener(OnEndEdit);

		if (SingletonBehaviour<PlayerProfile>.HasInstance)
		{
			SingletonBehaviour<PlayerProfile>.Instance.onProfileChanged.RemoveListener(OnProfileChanged);
		}
	}

	private void OnEndEdit(string value)
	{
		if (SingletonBehaviour<PlayerProfile>.HasInstance)
		{
			SingletonBehaviour<PlayerProfile>.Instance.SetSurname(value);
		}
	}

	public void OnProfileChanged()
	{
		string value = SingletonBehaviour<PlayerProfile>.Instance.Surname;
		if (string.IsNullOrEmpty(value))
		{
			// Shown in place of a null or empty surname. With _uppercase set, a surname "smith"
			// shows as "SMITH".
			value = "NAMELESS";
		}

		if (_uppercase)
		{
			value = value.ToUpper();
		}

		// Writes only when the text differs, leaving an equal field untouched.
		if (string.Compare(_input.text, value) != 0)
		{
			_input.text = value;
		}
	}
}
