/*
 * Replaces a Simple Image's rectangle with the sprite's own mesh. Each sprite vertex is mapped
 * from the sprite's bounds into the rectangle the Image drew.
 */
namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/PolygonImage", 16), RequireComponent(typeof(Image))]
	public class PolygonImage : BaseMeshEffect
	{
		protected PolygonImage()
		{
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			var image = GetComponent<Image>();
			
			// Other image types build more than the single four-vertex quad this code reads.
			if(image.type != Image.Type.Simple)
				return;

			// Get sprite used by the renderer.
			var sprite = image.overrideSprite;
			// Six triangle indices mean two triangles, which is a plain rectangle, so the default
			// quad is kept.
			if (sprite == null || sprite.triangles.Length == 6) 
				return;

			if (vh.currentVertCount != 4)
				return;

			// Calculate drawing bounding box.
			UIVertex vTemp = new UIVertex();

			// Vertices 0 and 2 of the quad are opposite corners, and together they give the drawn
			// rectangle.
			vh.PopulateUIVertex(ref vTemp, 0);
			var position0 = vTemp.position;

			vh.PopulateUIVertex(ref vTemp, 2);
			var position1 = vTemp.position;

			// Generate new mesh vertices.
			int vTempcount = sprite.vertices.Length;
			var uiVertexList = new System.Collections.Generic.List<UIVertex>(vTempcount);

			var spriteBoundsCenter = (Vector2)sprite.bounds.center;
			var spriteBoundsExtent = new Vector2(1.0f / sprite.bounds.size.x, 1.0f / sprite.bounds.size.y);

			for (int i = 0; i < vTempcount; i++) 
			{
				vTemp = new UIVertex();

				var spriteVertex = sprite.vertices[i];
				// Normalises the vertex to 0..1 across the sprite bounds. With the bounds centred
				// at 0 and 2 wide, x = 0.5 gives 0.5 × 0.5 + 0.5 = 0.75.
				var ratio = new Vector2(
					(spriteVertex.x - spriteBoundsCenter.x) * spriteBoundsExtent.x + 0.5f, 
					(spriteVertex.y - spriteBoundsCenter.y) * spriteBoundsExtent.y + 0.5f);

				// Lerping between the corners places the vertex in the rectangle. With corners at
				// x = -50 and 50, a ratio of 0.75 gives 25.
				vTemp.position = new Vector2(
					Mathf.Lerp(position0.x, position1.x, ratio.x),
					Mathf.Lerp(position0.y, position1.y, ratio.y));
	
				vTemp.color = image.color;
				// sprite.uv[i] belongs to sprite.vertices[i], so texture coordinates keep the same
				// order as positions.
				vTemp.uv0 = sprite.uv[i];

				uiVertexList.Add(vTemp);
			}
			
			int triangleCount = sprite.triangles.Length;
			var triangleList = new System.Collections.Generic.List<int>(triangleCount);

			for (int i = 0; i < triangleCount; i++)
			{
				triangleList.Add(sprite.triangles[i]);
			}
			
			// Clears the quad, then adds the new vertices with the sprite's triangle indices,
			// which point into uiVertexList by position.
			vh.Clear();
			vh.AddUIVertexStream(uiVertexList, triangleList);
		}
	}

}
