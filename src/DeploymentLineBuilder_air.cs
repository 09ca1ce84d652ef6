/*
 * Builds an arched line with an arrowhead between two grid cells. Start converts the source and
 * target grid positions to world space and pulls both ends in. It then lays a strip of
 * LineWidth-long quads along the straight line up to the arrow's base, followed by one arrow quad.
 * GetArcHeight then replaces every vertex's height, so both meshes follow one parabola. Like the
 * ground variant, Start relies on Initialize from the base class having set the target
 * information.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeploymentLineBuilder_air : DeploymentLineBuilder
{
    /// <summary>
    /// Height given to the two ends of the arc; the arc is raised on top of it.
    /// </summary>
    public float BaseHeight;
    /// <summary>
    /// Peak arc height per world unit of distance between the trimmed end points, so longer lines
    /// arch higher (see GetArcHeight).
    /// </summary>
    public float ArcHeight = 0.5f;


    private void Start()
    {
        Vector3 sourceWorld, targetWorld;
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(_targetInformation._sourceX,
            _targetInformation._sourceZ, out sourceWorld);
        GridVisualizationHelpers.GetWorldPositionFromGridPosition(_targetInformation._targetX,
            _targetInformation._targetZ, out targetWorld);

        Vector3 direction = (targetWorld - sourceWorld).normalized;
        // Trims 0.25 from the source end and 0.35 from the target end, so the drawn line stops
        // short of both grid positions.
        sourceWorld = sourceWorld + direction * 0.25f;
        targetWorld = targetWorld - direction * 0.35f;

        // Horizontal perpendicular to the line, used to widen each quad by half LineWidth to each
        // side.
        Vector3 left = Vector3.Cross(Vector3.up, direction);
        float length = (targetWorld - sourceWorld).magnitude;

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> indices = new List<int>();

        // One quad per LineWidth of length before the arrow base. For example, length 1.7,
        // ArrowSize.y 0.4 and LineWidth 0.2 give ceil(1.3 / 0.2) = 7 quads.
        int count = Mathf.CeilToInt((length - ArrowSize.y) / LineWidth);
        for (int i = 0; i < count; i++)
        {
            float lengthPercent = (i * (LineWidth)) / length;
            float endPercent = ((i + 1) * LineWidth) / length;
            // Clamps the last quad to the arrow base, so it can be shorter than LineWidth. In the
            // example above, the seventh quad runs from 1.2 to 1.3 instead of 1.4.
            float adjustedEndPercent = Mathf.Min(endPercent, (length - ArrowSize.y) / length);

            Vector3 currentStart = sourceWorld + (targetWorld - sourceWorld) * lengthPercent;
            Vector3 currentEnd = sourceWorld + (targetWorld - sourceWorld) * adjustedEndPercent;

            vertices.Add(currentStart + left * LineWidth * 0.5f);
            vertices.Add(currentEnd + left * LineWidth * 0.5f);
            vertices.Add(currentEnd - left * LineWidth * 0.5f);
            vertices.Add(currentStart - left * LineWidth * 0.5f);

            uvs.Add(new Vector2(1.0f, 0.0f));
            // The far V is the fraction of a full quad this one covers, so a clipped last quad
            // shows part of the texture instead of a stretched copy. In the example that is 0.1 /
            // 0.2 = 0.5.
            uvs.Add(new Vector2(1.0f, (adjustedEndPercent - lengthPercent) / (endPercent - lengthPercent)));
            uvs.Add(new Vector2(0.0f, (adjustedEndPercent - lengthPercent) / (endPercent - lengthPercent)));
            uvs.Add(new Vector2(0.0f, 0.0f));

            // Two triangles per quad over its four vertices; each quad's indices are offset by 4.
            indices.Add(i * 4 + 0);
            indices.Add(2 + i * 4);
            indices.Add(1 + i * 4);
            indices.Add(2 + i * 4);
            indices.Add(0 + i * 4);
            indices.Add(3 + i * 4);
        }

        // Apply the visual arc
        Vector3[] vertices_array = vertices.ToArray();
        for (int i = 0; i < vertices_array.Length; i++)
        {
            // Only Y is replaced. X and Z keep the straight layout, so the strip rises and falls
            // without bending sideways. Set works in place here because array elements are
            // variables.
            vertices_array[i].Set(vertices_array[i].x,
                GetArcHeight(vertices_array[i], sourceWorld, targetWorld),
                vertices_array[i].z);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices_array;
        mesh.triangles = indices.ToArray();
        mesh.uv = uvs.ToArray();

        Line.mesh = mesh;

        // Now build the arrow at the end.
        List<Vector3> vertices_arrow = new List<Vector3>();
        List<Vector2> uvs_arrow = new List<Vector2>();
        List<int> indices_arrow = new List<int>();

        // The arrow spans ArrowSize.x across and ArrowSize.y back from the trimmed target, so its
        // base edge meets the strip's clamped end.
        vertices_arrow.Add(targetWorld + left * ArrowSize.x * 0.5f - direction * ArrowSize.y);
        vertices_arrow.Add(targetWorld + left * ArrowSize.x * 0.5f);
        vertices_arrow.Add(targetWorld - left * ArrowSize.x * 0.5f);
        vertices_arrow.Add(targetWorld - left * ArrowSize.x * 0.5f - direction * ArrowSize.y);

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

        // Apply the visual arc
        Vector3[] vertices_arrow_array = vertices_arrow.ToArray();
        for (int i = 0; i < vertices_arrow_array.Length; i++)
        {
            // Uses the same end points as the strip, so the arrow follows the same curve and stays
            // joined to the line. Its tip at the target gets BaseHeight.
            vertices_arrow_array[i].Set(vertices_arrow_array[i].x,
                GetArcHeight(vertices_arrow_array[i], sourceWorld, targetWorld),
                vertices_arrow_array[i].z);
        }

        Mesh mesh_arrow = new Mesh();
        mesh_arrow.vertices = vertices_arrow_array;
        mesh_arrow.triangles = indices_arrow.ToArray();
        mesh_arrow.uv = uvs_arrow.ToArray();
        Arrow.mesh = mesh_arrow;
    }

    /// <summary>
    /// Projects the position onto the from-to line to get t in 0..1, maps t to 1 - (2t - 1)^2 (0 at
    /// both ends, 1 at the middle) and returns BaseHeight plus that times ArcHeight times the line
    /// length. Example: t = 0.25 gives 1 - 0.25 = 0.75; with length 4 and ArcHeight 0.5 that is 1.5
    /// above BaseHeight.
    /// </summary>
    private float GetArcHeight (Vector3 position, Vector3 from, Vector3 to)
    {
        // Find how far along the "arc" our current position is
        Vector3 line = to - from;
        Vector3 linePositionPos = position - from;
        float projection = Vector3.Dot(line.normalized, linePositionPos.normalized);
        // Magnitude times the cosine is the distance along the line, and dividing by the line
        // length gives t. Because left is perpendicular to the line, both sides of a quad get the
        // same t.
        float length = Mathf.Clamp01((linePositionPos.magnitude * projection) / line.magnitude);

        // basically; we're going to just draw a curve down by maxing near 0.5
        length = (length - 0.5f) * 2.0f;
        length = (1.0f - (length * length));
        float lengthMagnitude = line.magnitude;

        float height = ArcHeight * lengthMagnitude;
        return height * length  + BaseHeight;
    }
}
