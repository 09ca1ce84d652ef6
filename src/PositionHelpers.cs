using Simulation;

public class PositionHelpers
{
    // Is the position provided within the level bounds as defined by the game state
    public static bool IsInsideLevel(GameState state, int posX, int posZ)
    {
        // Bounds are zero-based: valid x runs 0 to SizeX-1 and valid z runs 0 to SizeZ-1.
        return posX >= 0 && posZ >= 0 && posX < state.SizeX && posZ < state.SizeZ;
    }
}
