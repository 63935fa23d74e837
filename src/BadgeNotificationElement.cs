/*
 * Queues awards reported by the player profile and shows them one at a time. Each award fills the
 * title and icon, sets the animator's "Showing" flag for the show duration, clears it, then waits
 * out the pause before the next. A single coroutine drains the queue, and _isShowing stops a
 * second one from starting. Awards that arrive while the object is inactive stay queued until
 * OnEnable calls Show again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BadgeNotificationElement : MonoBehaviour
{
	[SerializeField]
	private float _showDuration = 4f;
	[SerializeField]
	private float _pauseDuration = 2f;

	private Animator _animator;
	[SerializeField]
	private Text _title;
	[SerializeField]
	private Image _icon;
	[SerializeField]
	[SoundPrototype]
	private string _achievementSound;

	private static int _showingHash = Animator.StringToHash("Showing");

	private List<AwardType> _awardList = new List<AwardType>();
	private bool _isShowing = false;

	void Start()
	{
		_animator = GetComponent<Animator>();
		PlayerProfile.Instance.onAwardAchieved.AddListener(OnAwardAchieved);
	}

	void OnEnable()
	{
		Show();
	}

	void OnDisable()
	{
		// A coroutine halted by deactivation never reaches its final line, so the flag is cleared
		// here to let Show start a new one later.
		_isShowing = false;
	}
	
	public void Show()
	{
		if(!_isShowing && this.gameObject.activeInHierarchy)
		{
			StartCoroutine(ShowRoutine());
		}
	}

	private IEnumerator ShowRoutine()
	{
		_isShowing = true;
		while(_awardList.Count > 0)
		{
			AwardType awardToShow = _awardList[0];
			// The queue is first-in, first-out, so this removes the first entry.
			_awardList.Remove(awardToShow);
			Populate(awardToShow);
			_animator.SetBool(_showingHash, true);
			SoundFactory.Prefetch(_achievementSound).SetPositionToListener().Play();
			yield return new WaitForSeconds(_showDuration);
			_animator.SetBool(_showingHash, false);
			yield return new WaitForSeconds(_pauseDuration);
		}
		_isShowing = false;
	}
	
	private void OnAwardAchieved(AwardType awardType)
	{
		_awardList.Add(awardType);
		Show();
	}
	
	private void Populate(AwardType awardType)
	{
		// Without campaign data or a matching condition, the title and icon keep whatever the
		// previous award set.
		if(GameManager.HasInstance && GameManager.Instance.HasCampaignData)
		{
			AwardCondition awardCondition = GameManager.Instance.CampaignData.FindAwardCondition(awardType);
			if(awardCondition != null)
			{
				_title.text = awardCondition.AwardTitle.ToUpper();
				_icon.sprite = awardCondition.AwardIcon;
			}
		}
	}
}
