using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The newspaper popup: shows the papers added to it one after another (image, headline, body and bullets).</summary>
public class NewspaperDialog : UIManager.PopupDialog
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _headlineText;
    [SerializeField]
    private Text _bodyText;
    [SerializeField]
    private Text _bulletsText;

    private List<INewspaperData> _papers = new List<INewspaperData>();

    public void Add(INewspaperData newspaperData)
    {
        _papers.Add(newspaperData);
        if (_isShowing && _papers.Count == 1)
        {
            ShowPaper(newspaperData);
        }
        AddToQueue();
    }

    public override void OnShowDialog()
    {
        _isShowing = true;
        gameObject.SetActive(true);
        if (_papers.Count > 0)
        {
            ShowPaper(_papers[0]);
        }
    }

    // Closing the dialog discards the papers not yet read.
    public override void OnHideDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
        _papers.Clear();
    }

    // Turns to the next paper, closing after the last.
    public override void OnGuardClicked()
    {
        if (_papers.Count > 0)
        {
            _papers.RemoveAt(0);
        }

        if (_papers.Count > 0)
        {
            ShowPaper(_papers[0]);
        }
        else
        {
            RemoveFromQueue();
        }
    }

    private void ShowPaper(INewspaperData paper)
    {
        _image.sprite = paper.Image;
        _image.enabled = paper.Image != null;
        _headlineText.text = paper.Headline;
        _bodyText.text = paper.Body;

        StringBuilder bullets = new StringBuilder();
        if (paper.Bullets != null)
        {
            for (int i = 0; i < paper.Bullets.Count; i++)
            {
                bullets.Append("\u2022 ").AppendLine(paper.Bullets[i]);
            }
        }
        _bulletsText.text = bullets.ToString();
    }
}
