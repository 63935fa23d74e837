using UnityEngine;
using UnityEngine.UI;

/// <summary>Colours the vertices of the Graphic beside it along a gradient, horizontally or vertically (set up by UIStyleDefinition).</summary>
public class UIGradient : BaseMeshEffect
{
    public enum Direction
    {
        Horizontal,
        Vertical
    }

    // What the gradient spans: the graphic's rect, or the bounds of its mesh.
    public enum Space
    {
        Rect,
        Mesh
    }

    public enum BlendMode
    {
        Override,
        Multiply,
        Add
    }

    [SerializeField]
    private Direction _direction = Direction.Vertical;
    [SerializeField]
    private Space _space;
    [SerializeField]
    private BlendMode _blendMode = BlendMode.Multiply;
    [SerializeField]
    private Gradient _gradient = new Gradient();
    [SerializeField]
    private bool _dynamicUpdate;

    public void Setup(Direction direction, Space space, BlendMode blendMode, Gradient gradient, bool dynamicUpdate)
    {
        _direction = direction;
        _space = space;
        _blendMode = blendMode;
        _gradient = gradient;
        _dynamicUpdate = dynamicUpdate;

        if (graphic != null)
        {
            graphic.SetVerticesDirty();
        }
    }

    private void Update()
    {
        if (_dynamicUpdate && graphic != null)
        {
            graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        int count = vh.currentVertCount;
        if (!IsActive() || count == 0)
        {
            return;
        }

        UIVertex vertex = new UIVertex();
        float min;
        float max;
        if (_space == Space.Rect && graphic != null && graphic.rectTransform != null)
        {
            Rect rect = graphic.rectTransform.rect;
            min = _direction == Direction.Horizontal ? rect.xMin : rect.yMin;
            max = _direction == Direction.Horizontal ? rect.xMax : rect.yMax;
        }
        else
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                float position = GetPosition(vertex);
                min = Mathf.Min(min, position);
                max = Mathf.Max(max, position);
            }
        }

        for (int i = 0; i < count; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            Color color = _gradient.Evaluate(Mathf.InverseLerp(min, max, GetPosition(vertex)));
            vertex.color = Blend(vertex.color, color);
            vh.SetUIVertex(vertex, i);
        }
    }

    private float GetPosition(UIVertex vertex)
    {
        return _direction == Direction.Horizontal ? vertex.position.x : vertex.position.y;
    }

    private Color Blend(Color original, Color gradient)
    {
        switch (_blendMode)
        {
            case BlendMode.Multiply:
                return original * gradient;
            case BlendMode.Add:
                return original + gradient;
            default:
                return gradient;
        }
    }
}
