/*
 * Count condition that looks at the goods-store components on the filtered objects. A store is
 * counted when its goods type is in the mask and its current amount lies in the supply range. The
 * total can also be published as a keyword.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ScenarioConditions
{
    public class IfCountGoods : IfCount
    {
        /// <summary>
        /// FormerlySerializedAs keeps filter references that were saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("_unitFilter")]
        [SerializeField] private Filter _filter;
        [SerializeField] private Interval _supplyRange;
        /// <summary>
        /// Defaults to every goods type, so only the supply range limits the count.
        /// </summary>
        [SerializeField, EnumMask] private GoodsType _goodsType = (GoodsType) EnumMask.Everything;        
        [SerializeField] private SetKeyword _setKeywordForResult = new("goodsCount");

        protected override int EvaluateCount()
        {
            int count = 0;

            List<IGoodsStore> goodsStores = new List<IGoodsStore>();
            _filter.GetCellObjectComponents(goodsStores);

            for (int i = 0; i < goodsStores.Count; ++i)
            {
                if (EnumMask.Contains(_goodsType, goodsStores[i].GoodsType) && _supplyRange.Contains(goodsStores[i].CurrentGoodsAmount))
                {
                    count++;
                }
            }

            _setKeywordForResult.TrySet(count);
            return count;
        }
    }
}
