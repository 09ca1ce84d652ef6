/*
 * Converts between world positions and grid cells using the tile sizes in VisualizationConstants,
 * on the x and z axes only.
 */
using Simulation;
using UnityEngine;

public class GridVisualizationHelpers{

    public static void GetGridPositionFromWorldPosition(Vector3 worldPosition, ref Pos2d position)
    {
        int x = -1, z = -1;
        GetGridPositionFromWorldPosition(worldPosition, out x, out z);

        position.X = x;
        position.Z = z;
    }

    public static void GetGridPositionFromWorldPosition(Vector3 worldPosition, out int x, out int z)
    {
        var xWorld = worldPosition.x / VisualizationConstants.TileSizeX;
        var zWorld = worldPosition.z / VisualizationConstants.TileSizeZ;
        
        // Flooring rather than truncating keeps negative coordinates in the right cell: an x of
        // -0.1 tile widths gives -1, not 0.
        x = Mathf.FloorToInt(xWorld);
        z = Mathf.FloorToInt(zWorld);
    }

    /// <summary>
    /// The centre of a grid cell in world space: cells are 15 units wide, so x = 1 gives 22.5.
    /// </summary>
    public static void GetWorldPositionFromGridPosition(float x, float z, out Vector3 worldPosition)
    {
        worldPosition = new Vector3(x * VisualizationConstants.TileSizeX + 7.5f, 0f, z * VisualizationConstants.TileSizeZ + 7.5f);
    }

    public static void TransformWorldSpaceToGridSpace(ref Vector3 worldPosition)
    {
        // Inverts GetWorldPositionFromGridPosition without rounding, so a cell centre maps to
        // whole numbers and other points to fractions; y is left unchanged.
        worldPosition.x = (worldPosition.x - 7.5f) / VisualizationConstants.TileSizeX;
        worldPosition.z = (worldPosition.z - 7.5f) / VisualizationConstants.TileSizeZ;
    }
}
