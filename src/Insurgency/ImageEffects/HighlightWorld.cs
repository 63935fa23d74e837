using System.Collections.Generic;
using UnityEngine;

namespace Insurgency.ImageEffects
{
    /// <summary>Image effect on the game camera that highlights cells: markers (until cleared) and timed pings.</summary>
    [AddComponentMenu("Insurgency/Image Effects/Highlight World")]
    public class HighlightWorld : MonoBehaviour
    {
        public struct Ping
        {
            public PingStyle style;
            public float startTime;
        }

        private readonly Dictionary<Cell, CellMarkerType> _markers = new Dictionary<Cell, CellMarkerType>();
        private readonly Dictionary<Cell, Ping> _pings = new Dictionary<Cell, Ping>();
        private readonly List<Cell> _expired = new List<Cell>();

        public IDictionary<Cell, CellMarkerType> Markers { get { return _markers; } }
        public IDictionary<Cell, Ping> Pings { get { return _pings; } }

        public void AddMarker(Cell cell, CellMarkerType markerType)
        {
            _markers[cell] = markerType;
        }

        public void AddMarkers(IEnumerable<Cell> cells, CellMarkerType markerType)
        {
            foreach (Cell cell in cells)
            {
                AddMarker(cell, markerType);
            }
        }

        public void ClearMarkers()
        {
            _markers.Clear();
        }

        // Pings the cells in the style of the InkPot swatch of that name.
        public void PingCells(IEnumerable<Cell> cells, string swatchName)
        {
            Ping ping = new Ping { style = SingletonBehaviour<InkPot>.Instance.GetPingSwatch(swatchName), startTime = Time.time };
            foreach (Cell cell in cells)
            {
                _pings[cell] = ping;
            }
        }

        public void ClearPings()
        {
            _pings.Clear();
        }

        private void Update()
        {
            foreach (KeyValuePair<Cell, Ping> pair in _pings)
            {
                if (pair.Value.style.duration > 0f && Time.time - pair.Value.startTime >= pair.Value.style.duration)
                {
                    _expired.Add(pair.Key);
                }
            }

            foreach (Cell cell in _expired)
            {
                _pings.Remove(cell);
            }

            _expired.Clear();
        }
    }
}
