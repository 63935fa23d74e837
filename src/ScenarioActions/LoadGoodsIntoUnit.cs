/*
 * Loads one goods type into the goods transports found by the storage filter, in filter order. A
 * transport that cannot hold the type is skipped with a warning. The first transport that already
 * holds goods ends the loop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioActions
{
    public class LoadGoodsIntoUnit : ScenarioActionBehaviour
    {
        [SerializeField] private Filter _storageFilter;
        [SerializeField] private GoodsType _goodsType;

        public override void OnMyScenarioEventExecute()
        {
            List<GoodsTransport> locations = new List<GoodsTransport>();
            GetLocations(locations);
            GoodsTransport targetGoodsTransport = null;
            for (int i = 0; i < locations.Count; ++i)
            {
                targetGoodsTransport = locations[i];

                if (!targetGoodsTransport.CanStoreGoodsType(_goodsType))
                {
                    Debug.LogWarningFormat(targetGoodsTransport, "{0} can't be loaded into {1}", _goodsType,
                                           targetGoodsTransport.name);
                    continue;
                }

                // This break ends the whole loop, so transports after the first loaded one get
                // nothing, even if they are empty.
                if (!targetGoodsTransport.IsEmpty)
                {
                    break;
                }

                targetGoodsTransport.StoreGoods(_goodsType);
            }
        }

        public override void OnMyScenarioEventExecuteCompleted()
        {
        }

        private void GetLocations(List<GoodsTransport> results)
        {
            // Clearing first means the list holds only this query's results, even if a caller
            // reuses it.
            results.Clear();
            _storageFilter.GetCellObjectComponents(results);
        }
    }
}
