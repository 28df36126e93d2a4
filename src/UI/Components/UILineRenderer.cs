using UnityEngine;
using UnityEngine.UI;

namespace QuadMod.UI.Components
{
    /// <summary>
    /// Graphic that draws a line through Points, one quad of LineThickness per segment.
    /// </summary>
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points;
        public float LineThickness = 2f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (Points == null)
                return;

            for (int i = 0; i < Points.Length - 1; i++)
            {
                Vector2 start = Points[i];
                Vector2 end = Points[i + 1];
                // Half the thickness to each side, perpendicular to the segment.
                Vector2 direction = (end - start).normalized;
                Vector2 offset = new Vector2(-direction.y, direction.x) * (LineThickness / 2f);

                UIVertex[] quad = new UIVertex[4];
                Vector2[] corners = { start - offset, start + offset, end + offset, end - offset };
                for (int j = 0; j < quad.Length; j++)
                {
                    quad[j] = UIVertex.simpleVert;
                    quad[j].position = corners[j];
                    quad[j].color = color;
                }
                vh.AddUIVertexQuad(quad);
            }
        }
    }
}
