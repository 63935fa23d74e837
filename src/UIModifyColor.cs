/*
 * Tints a UI graphic when its mesh is rebuilt, by multiplying each vertex color by a serialized
 * color.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIModifyColor : BaseMeshEffect {

	[SerializeField] private Color _modifyColor;

	public override void ModifyMesh (VertexHelper helper) {
		if (!IsActive ())
			return;
		UIVertex tempVertex = new UIVertex ();
		for (int i = 0; i < helper.currentVertCount; i++) {
			helper.PopulateUIVertex (ref tempVertex, i);
			// The multiply is per channel, so white leaves the vertex unchanged; for example, a
			// red of 200 times 0.5 gives 100.
			tempVertex.color *= _modifyColor;
			helper.SetUIVertex (tempVertex, i);
		}
	}

}
