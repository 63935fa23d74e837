using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The HUD panel of scenario instructions: pages of text and picture, turned with next/previous buttons; hidden when there are none.</summary>
public class InstructionDisplay : MonoBehaviour
{
    [Serializable]
    public class Instruction
    {
        public string text;
        public Sprite sprite;

        public Instruction(string text, Sprite sprite)
        {
            this.text = text;
            this.sprite = sprite;
        }
    }

    [SerializeField]
    private Text _text;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _pageText;
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private Button _previousButton;

    private List<Instruction> _instructions = new List<Instruction>();
    private int _page;
    private bool _clearOnTurnEnd;

    private void Awake()
    {
        _nextButton.onClick.AddListener(() => ShowPage(_page + 1));
        _previousButton.onClick.AddListener(() => ShowPage(_page - 1));
    }

    public void SetInstructions(IList<Instruction> instructions, bool clearOnTurnEnd)
    {
        _instructions.Clear();
        if (instructions != null)
        {
            _instructions.AddRange(instructions);
        }

        if (clearOnTurnEnd && !_clearOnTurnEnd)
        {
            PlayerManager.Instance.HumanPlayer.onTurnEnd.AddListener(ClearInstructions);
        }
        else if (!clearOnTurnEnd && _clearOnTurnEnd)
        {
            PlayerManager.Instance.HumanPlayer.onTurnEnd.RemoveListener(ClearInstructions);
        }
        _clearOnTurnEnd = clearOnTurnEnd;

        ShowPage(0);
    }

    private void ClearInstructions()
    {
        PlayerManager.Instance.HumanPlayer.onTurnEnd.RemoveListener(ClearInstructions);
        _clearOnTurnEnd = false;
        SetInstructions(null, false);
    }

    private void ShowPage(int page)
    {
        gameObject.SetActive(_instructions.Count > 0);
        if (_instructions.Count == 0)
        {
            return;
        }

        _page = Mathf.Clamp(page, 0, _instructions.Count - 1);
        Instruction instruction = _instructions[_page];
        _text.text = instruction.text;
        _image.sprite = instruction.sprite;
        _image.gameObject.SetActive(instruction.sprite != null);
        _pageText.text = string.Format("{0}/{1}", _page + 1, _instructions.Count);
        _previousButton.interactable = _page > 0;
        _nextButton.interactable = _page < _instructions.Count - 1;
    }
}
