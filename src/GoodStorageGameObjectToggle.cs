/*
 * Shows stock levels visually: on each goods add or remove event, every set whose type matches the
 * event activates as many of its objects as the current count.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoodStorageGameObjectToggle : MonoBehaviour, IGoodsStorageListener
{
    [SerializeField]
    private List<GoodsSet> _goodsSets;

    [System.Serializable]
    public class GoodsSet
    {
        [SerializeField]
        private GoodsType _goodsType;

        [SerializeField]
        private List<GameObject> _gameObjects;

        /// <summary>
        /// Sets for other goods types ignore the event.
        /// </summary>
        public void Set(GoodsType type, int count)
        {
            if (type != _goodsType)
                return;

            for (int i = 0; i < _gameObjects.Count; i++)
            {
                // The first count objects are active and the rest inactive. With count 2 and four
                // objects, objects 0 and 1 are shown and 2 and 3 are hidden. Any count at or above
                // the list size shows them all.
                _gameObjects[i].SetActive(i < count);
            }
        }
    }

    public void OnAddGoods(GoodsType type, int currentCount)
    {
        for (int i = 0; i < _goodsSets.Count; i++)
        {
            _goodsSets[i].Set(type, currentCount);
        }
    }

    public void OnRemoveGoods(GoodsType type, int currentCount)
    {
        for (int i = 0; i < _goodsSets.Count; i++)
        {
            _goodsSets[i].Set(type, currentCount);
        }
    }
}
