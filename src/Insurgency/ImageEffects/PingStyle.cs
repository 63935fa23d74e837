using System;
using UnityEngine;

namespace Insurgency.ImageEffects
{
    /// <summary>How HighlightWorld pings a cell: its colour and how long the ping lasts (0 = until cleared).</summary>
    [Serializable]
    public class PingStyle
    {
        public Color color = Color.white;
        public float duration = 1f;
    }
}
