/*
 * Builds a flat line and arrow between two grid cells. When source and target share a Z row, the
 * line is one straight quad. Otherwise it is an L: a first leg along the source row to the corner
 * at the target's X, then a second leg to the target. In the L case the arrow is turned to face
 * along the second leg. The first leg, and the arrow of a straight line, are shifted sideways by
 * adjustmentToTarget. Start reads target information that Initialize must set first.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeploymentLineBuilder_ground : DeploymentLineBuilder
{
    private void Start()
    {
        // Only the Z rows decide the shape; a difference in X alone still gives a straight line.
        bool isAngled = (_targetInformation._sourceZ != _targetInformation._targetZ);

        Vector3 sourceWorld, targetWorld, targetWorldXSourceZ;
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(_targetInformation._sourceX,
            _targetInformation._sourceZ, out sourceWorld);
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(_targetInformation._targetX,
            _targetInformation._targetZ, out targetWorld);
        // The corner of the L, at the target's column and the source's row. For a straight line it
        // is the same grid position as the target.
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(_targetInformation._targetX,
            _targetInformation._sourceZ, out targetWorldXSourceZ);

        // Direction of the first leg only; for a straight line that is the whole line.
        Vector3 direction = (targetWorldXSourceZ - sourceWorld).normalized;
        Vector3 left = Vector3.Cross(Vector3.up, direction);

        Vector3 arrowNormal;
        Vector3 arrowLeft;

        if (isAngled)
        {
            // Points along the second leg, from the corner to the target; arrowLeft is its
            // horizontal perpendicular.
            arrowNormal = (targetWorld - targetWorldXSourceZ).normalized;
            arrowLeft = Vector3.Cross(Vector3.up, arrowNormal);
        }
        else
        {
            arrowNormal = direction;
            arrowLeft = left;
        }

        // Adding it to one side's half-width and subtracting it from the other's shifts the quad
        // sideways without changing its width.
        float adjustmentToTarget = 0.15f;

        // Build the line out of some quads.
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> indices = new List<int>();

        if (!isAngled)
        {
            // Straight case: starts 0.5 past the source and ends ArrowSize.y + 0.5 before the
            // target, which is exactly where the arrow quad's base edge lies.
            vertices.Add(sourceWorld + left * (LineWidth * 0.5f + adjustmentToTarget) + direction * 0.5f);
            vertices.Add(targetWorld + left * (LineWidth * 0.5f + adjustmentToTarget) - direction * (ArrowSize.y + 0.5f));
            vertices.Add(targetWorld - left * (LineWidth * 0.5f - adjustmentToTarget) - direction * (ArrowSize.y + 0.5f));
            vertices.Add(sourceWorld - left * (LineWidth * 0.5f - adjustmentToTarget) + direction * 0.5f);

            // V counts one texture repeat per LineWidth of length, so the texture tiles instead of
            // stretching. For example, length 3 and width 0.2 gives V up to 15.
            float length = (vertices[0] - vertices[1]).magnitude;

            uvs.Add(new Vector2(1.0f, 0.0f));
            uvs.Add(new Vector2(1.0f, 1.0f * length / LineWidth));
            uvs.Add(new Vector2(0.0f, 1.0f * length / LineWidth));
            uvs.Add(new Vector2(0.0f, 0.0f));

            indices.Add(0);
            indices.Add(2);
            indices.Add(1);
            indices.Add(2);
            indices.Add(0);
            indices.Add(3);
        }
        else
        {
            vertices.Add(sourceWorld + left * (LineWidth * 0.5f + adjustmentToTarget) + direction * 0.5f);
            // The first leg ends at the corner, with its two far vertices moved along direction by
            // opposite amounts of half LineWidth. The sign of arrowNormal.z * left.z flips with
            // the turn. One edge overshoots the corner and the other stops short, leaving a
            // diagonal joint.
            vertices.Add(targetWorldXSourceZ + left * (LineWidth * 0.5f + adjustmentToTarget) - direction * (arrowNormal.z * left.z * LineWidth * 0.5f));
            vertices.Add(targetWorldXSourceZ - left * (LineWidth * 0.5f - adjustmentToTarget) - direction * (-arrowNormal.z * left.z * LineWidth * 0.5f));
            vertices.Add(sourceWorld - left * (LineWidth * 0.5f - adjustmentToTarget) + direction * 0.5f);
            // The second leg reuses the first leg's far vertices as its start edge, so the legs
            // meet without a gap. It ends at the arrow's base, ArrowSize.y + 0.5 before the
            // target.
            vertices.Add(vertices[1]);
            vertices.Add(targetWorld + arrowLeft * (LineWidth * 0.5f) - arrowNormal * (ArrowSize.y + 0.5f));
            vertices.Add(targetWorld - arrowLeft * (LineWidth * 0.5f) - arrowNormal * (ArrowSize.y + 0.5f));
            vertices.Add(vertices[2]);

            float length_ortho = (vertices[0] - vertices[1]).magnitude;
            float length_ortho_bottom = (vertices[3] - vertices[2]).magnitude;
            float length_forward = (vertices[4] - vertices[5]).magnitude;
            float length_forward_bottom = (vertices[7] - vertices[6]).magnitude;

            // The second leg's V continues from the first leg's top edge. Its bottom edge is
            // counted back from the far end, so both edges reach the same V at the arrow even
            // though they differ in length.
            uvs.Add(new Vector2(1.0f, 0.0f));
            uvs.Add(new Vector2(1.0f, 1.0f * length_ortho / LineWidth));
            uvs.Add(new Vector2(0.0f, 1.0f * length_ortho_bottom / LineWidth));
            uvs.Add(new Vector2(0.0f, 0.0f));
            uvs.Add(uvs[1]);
            uvs.Add(new Vector2(1.0f, uvs[1].y + length_forward / LineWidth));
            uvs.Add(new Vector2(0.0f, uvs[5].y));
            uvs.Add(new Vector2(0.0f, uvs[5].y - length_forward_bottom / LineWidth));

            // Two quads with two triangles each, using the same winding as the straight case.
            indices.Add(0);
            indices.Add(2);
            indices.Add(1);
            indices.Add(2);
            indices.Add(0);
            indices.Add(3);
            indices.Add(4);
            indices.Add(6);
            indices.Add(5);
            indices.Add(6);
            indices.Add(4);
            indices.Add(7);
        }
        

        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = indices.ToArray();
        mesh.uv = uvs.ToArray();

        Line.mesh = mesh;

        // Now build the arrow at the end.
        float arrowAdjustment = adjustmentToTarget;
        // An L-shaped line's arrow follows the unshifted second leg, so it gets no sideways shift.
        if (isAngled)
        {
            arrowAdjustment = 0.0f;
        }
        List<Vector3> vertices_arrow = new List<Vector3>();
        List<Vector2> uvs_arrow = new List<Vector2>();
        List<int> indices_arrow = new List<int>();

        // The arrow quad runs from ArrowSize.y + 0.5 to 0.5 before the target along arrowNormal,
        // ArrowSize.x wide.
        vertices_arrow.Add(targetWorld + arrowLeft * (ArrowSize.x * 0.5f + arrowAdjustment) - arrowNormal * (ArrowSize.y + 0.5f));
        vertices_arrow.Add(targetWorld + arrowLeft * (ArrowSize.x * 0.5f + arrowAdjustment) - arrowNormal * 0.5f);
        vertices_arrow.Add(targetWorld - arrowLeft * (ArrowSize.x * 0.5f - arrowAdjustment) - arrowNormal * 0.5f);
        vertices_arrow.Add(targetWorld - arrowLeft * (ArrowSize.x * 0.5f - arrowAdjustment) - arrowNormal * (ArrowSize.y + 0.5f));

        float arrowLength = (vertices_arrow[0] - vertices_arrow[1]).magnitude;
        uvs_arrow.Add(new Vector2(1.0f, 0.0f));
        uvs_arrow.Add(new Vector2(1.0f, 1.0f));
        uvs_arrow.Add(new Vector2(0.0f, 1.0f));
        uvs_arrow.Add(new Vector2(0.0f, 0.0f));

        indices_arrow.Add(0);
        indices_arrow.Add(2);
        indices_arrow.Add(1);
        indices_arrow.Add(2);
        indices_arrow.Add(0);
        indices_arrow.Add(3);

        Mesh mesh_arrow = new Mesh();
        mesh_arrow.vertices = vertices_arrow.ToArray();
        mesh_arrow.triangles = indices_arrow.ToArray();
        mesh_arrow.uv = uvs_arrow.ToArray();
        Arrow.mesh = mesh_arrow;
    }
}
