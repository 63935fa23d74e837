/// <summary>How a decal colours its vertices: its own colour, the receiver's vertex colours, both multiplied, or its colour written straight into the vertex colours.</summary>
public enum BBDecalColourOperation
{
    UserColour,
    ReceiverColour,
    UserColourXReceiverColour,
    VertexColour
}
