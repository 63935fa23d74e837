using UnityEngine;

/// <summary>
/// The fog of war over the map: cells fade their fog in and out (Cell.RefreshFog) and invalidate it; the fog is then
/// written to a texture (one pixel a cell, alpha = fog) that the map shaders read as a global.
/// </summary>
public class FogOfWar : MonoBehaviour
{
    [SerializeField, Tooltip("Fog gained per second by a cell that is no longer revealed.")]
    private float _fogAppearSpeed = 1f;
    [SerializeField, Tooltip("Fog lost per second by a revealed cell.")]
    private float _fogDissapearSpeed = 2f;
    [SerializeField, Tooltip("The global shader texture the fog is written to.")]
    private string _globalTextureName = "_FogOfWarTex";

    private Texture2D _fogTexture;
    private bool _isDirty = true;

    public float FogAppearSpeed { get { return _fogAppearSpeed; } }
    public float FogDissapearSpeed { get { return _fogDissapearSpeed; } }

    public void Invalidate()
    {
        _isDirty = true;
    }

    private void LateUpdate()
    {
        if (!_isDirty || !CellManager.HasInstance || !Scenario.HasInstance)
        {
            return;
        }

        int width = Scenario.Instance.GridWidth;
        int height = Scenario.Instance.GridHeight;
        if (_fogTexture == null || _fogTexture.width != width || _fogTexture.height != height)
        {
            _fogTexture = new Texture2D(width, height);
        }

        CellManager cellManager = CellManager.Instance;
        var cells = cellManager.AllCells;
        for (int i = 0; i < cells.Count; i++)
        {
            _fogTexture.SetPixel(cellManager.GetCellColumn(cells[i]), cellManager.GetCellRow(cells[i]), new Color(0f, 0f, 0f, cells[i].FogLevel));
        }

        _fogTexture.Apply();
        Shader.SetGlobalTexture(_globalTextureName, _fogTexture);
        _isDirty = false;
    }
}
