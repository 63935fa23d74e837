/*
 * Shows one award image whose sprite depends on which of several grade awards the player holds,
 * and reports an award order for sorting. RefreshUniform checks grades in array order and displays
 * the sprite of the first held grade, so the preferred grade belongs first. If no grade is held,
 * it hides the object. GetAwardOrder scans every grade for the smallest positive order.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradedAward : MonoBehaviour, IUniformListener, ISortedAward
{
    [SerializeField]
    private Grade[] _grades;

    [SerializeField]
    private int _priority;
    
    private Image _image;

    Transform ISortedAward.transform
    {
        get { return this.transform; }
    }

    public int Priority
    {
        get { return this._priority; }
    }

    private void Awake()
    {
        this._image = this.GetComponent<Image>();
    }

    public void RefreshUniform()
    {
        bool alphaFound = false;

        for (int i = 0; i < this._grades.Length; i++)
        {
            if (SingletonBehaviour<PlayerProfile>.Instance.HasAward(this._grades[i].AwardType))
            {
                alphaFound = true;

                this._image.sprite = this._grades[i].Sprite;
                break;
            }
        }

        this.gameObject.SetActive(alphaFound);
    }

    public int GetAwardOrder()
    {
		// With no grades this returns -1. With grades but none awarded, it returns 0.
		if (this._grades.Length < 1)
		{
			return -1;
		}

		int awardOrder = 0;
		PlayerProfile profile = SingletonBehaviour<PlayerProfile>.Instance;

		for (int i = 0; i < this._grades.Length; i++)
		{
			int order = profile.GetAwardOrder(this._grades[i].AwardType);
			if (order > 0)
			{
				// Keeps the smallest positive order, so grade orders 0, 7 and 3 give 3.
				if (awardOrder == 0 || order < awardOrder)
				{
					awardOrder = order;
				}
			}
		}

		return awardOrder;
	}

    [System.Serializable]
    public class Grade
    {
        [SerializeField]
        private AwardType _awardType;

        [SerializeField]
        private Sprite _sprite;

        public AwardType AwardType
        {
            get { return this._awardType; }
        }

        public Sprite Sprite
        {
            get { return this._sprite; }
        }
    }
}
