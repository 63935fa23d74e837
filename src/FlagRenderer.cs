/*
 * Shows an army's flag texture on a renderer found through a socket. The change happens either at
 * once, or by shrinking the flag to nothing, swapping the texture, pausing and growing it back.
 * The texture is set through a MaterialPropertyBlock rather than on the material itself. If no
 * flag renderer is found the component disables itself, and SetArmy then does nothing.
 */
using Retro;
using UnityEngine;

public class FlagRenderer : MonoBehaviour, IArmyListener
{
	[SerializeField]
	private TransformSocket _flagSocket;

	[SerializeField]
	private TransformSocket _flagPoleSocket;

	// Internal Variables
	private Renderer _flagRenderer;

	private void Awake()
	{
		Transform target = _flagSocket.GetTransform();
		if (target != null)
			_flagRenderer = target.GetComponent<Renderer>();

		if (_flagRenderer == null)
		{
			// Being disabled is the flag that SetArmy checks before touching the missing renderer.
			enabled = false;
		}

		target = _flagPoleSocket.GetTransform();
		// The pole gets a fixed world rotation of 90 degrees about Y.
		if (target != null)
			target.rotation = Quaternion.Euler(0, 90, 0);
	}

	public void OnSetArmy(ArmyType army)
	{
		OnSetArmy(army, true);
	}

	public void OnSetArmy(ArmyType army, bool immediate)
	{
		if (immediate)
		{
			SetArmy(army);
		}
		else
		{
			// The inner sequence scales to zero over 0.5 s, swaps the texture and waits 0.2 s. The
			// outer tween then scales from zero to one over 0.5 s, both with cubic easing.
			RetroTweenScale.Scale(
				RetroTweenScale.ScaleTo(RetroTween.Single(this, "raiseFlag"), _flagRenderer.gameObject, new Vector3(0, 0, 0), 0.5f).EaseCubicInOut().UseLateDeltaTime().Then().Action(seq => SetArmy(army)).Wait(0.2f),
				_flagRenderer.gameObject, Vector3.zero, Vector3.one, 0.5f).EaseCubicInOut().UseLateDeltaTime().Then().Execute();
		}
	}
	
	private void SetArmy(ArmyType army)
	{
		if (!enabled)
			return;

		var block = new MaterialPropertyBlock();
		// The existing block is read first so that other per-renderer overrides survive the
		// texture change.
		_flagRenderer.GetPropertyBlock(block);
		block.SetTexture("_MainTex", SingletonBehaviour<InkPot>.Instance.GetArmyFlagTexture(army));
		_flagRenderer.SetPropertyBlock(block);
	}
}
