/*
 * Queues voice-over lines and plays them one at a time. PushVO appends names to a list, and Update
 * starts the front entry whenever no handle is active. The completion callback clears the handle,
 * so the next frame can start the following line.
 */
using UnityEngine;

public class VoiceOverManager : SingletonBehaviour<VoiceOverManager>
{
	private SoundFactoryHandle _handle;
	private string _currentVO;
	private System.Collections.Generic.List<string> _vos = new System.Collections.Generic.List<string>();

	public static void PushVO(string vo)
	{
		if(string.IsNullOrEmpty(vo) || SaveController.IsLoading)
		{
			return;
		}

		if(HasInstance)
		{
			// Drops immediate repeats: with an empty queue, a line equal to the one playing is
			// skipped; otherwise a line equal to the last queued one is skipped. Pushing A while
			// the queue is [A] leaves [A], but pushing B gives [A, B].
			if((Instance._vos.Count == 0 && vo != Instance._currentVO)
				|| (Instance._vos.Count > 0 && Instance._vos[Instance._vos.Count - 1] != vo))
			{
				Instance._vos.Add(vo);
			}
		}
	}

	void Update()
	{
		if(_handle == null && _vos.Count > 0)
		{
			_currentVO = _vos[0];
			_vos.RemoveAt(0);
			_handle = SoundFactory.Prefetch(_currentVO);
			if(_handle.IsValid())
			{
				_handle
					.OnComplete(HandleSoundComplete)
					.Play();
			}
			else
			{
				Debug.LogWarningFormat("{0} is an invalid voice over", _currentVO);
				// Clearing the state at once lets the next queued line start on the following
				// frame instead of stalling the queue.
				HandleSoundComplete(null);
			}
		}
	}

	private void HandleSoundComplete(SoundFactoryInstance instance)
	{
		_handle = null;
		_currentVO = string.Empty;
	}
}
