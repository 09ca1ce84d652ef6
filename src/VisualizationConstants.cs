/// <summary>
/// Tile size of 15 units along X and Z, with zero origin offsets.
/// </summary>
public class VisualizationConstants
{
	public const float TileSizeX = 15;
	public const float TileSizeZ = 15;
	public const float TileOriginOffsetX = 0;
	public const float TileOriginOffsetZ = 0;
}
