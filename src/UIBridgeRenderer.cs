/*
 * Exposes the object's RectTransform and Image, which Awake caches, and the image colour, which is
 * read and written through the Image. It also holds a BridgeDecorator reference whose setter skips
 * the assignment when the value is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBridgeRenderer : MonoBehaviour
{
    [SerializeField]
    private BridgeDecorator m_Decorator;

    public RectTransform rectTransform { get; protected set; }

    public Image image { get; protected set; }

    public Color color
    {
        get { return image.color; }
        set { image.color = value; }
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        image = GetComponent<Image>();
    }

    public BridgeDecorator decorator
    {
        get { return m_Decorator; }

        set
        {
            if(m_Decorator == value)
            {
                return ;
            }

            m_Decorator = value;
        }
    }
}
