/*
 * Base for menus: on show or hide it forwards the call to every IRefreshable found under it. It
 * also sets the "Open" bool on the first Animator in its own or child objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
	List<IRefreshable> refreshables = new List<IRefreshable>();

	public virtual void OnHide()
	{
		for (int i = 0; i < refreshables.Count; i++)
		{
			refreshables[i].Hide();
		}

		if (GetComponentInChildren<Animator>() != null)
		{
			GetComponentInChildren<Animator>().SetBool("Open", false);
		}
	}

	public virtual void OnShow()
	{
		for (int i = 0; i < refreshables.Count; i++)
		{
			refreshables[i].Show();
		}

		if (GetComponentInChildren<Animator>() != null)
		{
			GetComponentInChildren<Animator>().SetBool("Open", true);
		}
	}

	protected virtual void Awake()
	{
		if (refreshables.Count == 0)
		{
			// The true flag includes inactive children, and the Count check fills the list only
			// while it is still empty.
			GetComponentsInChildren<IRefreshable>(true, refreshables);
		}
	}
}
