/*
 * Converts between compass directions, their upper-case string names, grid offsets and turns
 * relative to a facing. Both offset conversions index one table whose rows are laid out in
 * Direction enum order. The rotation helpers treat the four cardinal values as a ring counted
 * modulo 4.
 */
namespace Simulation
{
	public class DirectionHelpers
	{
		public static string DirectionToString(Direction d)
		{
			string directionString = string.Empty;
			switch (d)
			{
				case Direction.North:
					directionString = "NORTH";
					break;
				case Direction.South:
					directionString = "SOUTH";
					break;
				case Direction.East:
					directionString = "EAST";
					break;
				case Direction.West:
					directionString = "WEST";
					break;
				// Any value other than the four compass directions, None included, becomes "NONE".
				default:
					directionString = "NONE";
					break;
			}

			return directionString;
		}

		public static Direction StringToDirection(string s)
		{
			Direction direction = Direction.None;

			// Matching is exact and case-sensitive, so "north", "NONE" or any other string leaves
			// Direction.None.
			switch (s)
			{
				case "NORTH":
					direction = Direction.North;
					break;
				case "SOUTH":
					direction = Direction.South;
					break;
				case "EAST":
					direction = Direction.East;
					break;
				case "WEST":
					direction = Direction.West;
					break;
			}

			return direction;
		}

		public static Direction GetOppositeDirection(Direction direction)
		{
			Direction oppositeDirection = Direction.None;
			switch (direction)
			{
				case Direction.North:
					oppositeDirection = Direction.South;
					break;
				case Direction.South:
					oppositeDirection = Direction.North;
					break;
				case Direction.East:
					oppositeDirection = Direction.West;
					break;
				case Direction.West:
					oppositeDirection = Direction.East;
					break;
				default:
					oppositeDirection = Direction.None;
					break;
			}
			return oppositeDirection;
		}
		
		/// <summary>
		/// Sign reduces each axis to -1, 0 or 1, so distance does not matter. For example, (0, 5)
		/// becomes (0, 1) and matches the row labeled North. A diagonal such as (2, -3) becomes (1,
		/// -1), matches no row and ends as None.
		/// </summary>
		public static Direction GetDirectionFromOffset(int dx, int dz)
		{
			// Get normalized values.
			int nx = System.Math.Sign(dx);
			int nz = System.Math.Sign(dz);

			// This walks the enum values up to Count, so the DirectionOffset rows must follow the
			// enum order.
			for (Direction it = Direction.North; it < Direction.Count; it++)
			{
				if (DirectionOffset[(int)it].X == nx &&
					DirectionOffset[(int)it].Z == nz)
				{
					return it;
				}
			}

			return Direction.None;
		}
		
		public static Pos2d GetOffsetFromDirection(Direction direction)
		{
			// Values past West read the row labeled None, so None and anything above it give (0,
			// 0).
			if (direction <= Direction.West)
			{
				return DirectionOffset[(int)direction];
			}
			else
			{
				return DirectionOffset[(int)Direction.None];
			}
		}
		
		public static Direction TransformDirection(Direction originalDirection, RelativeDirection relativeDirection)
		{
			Direction newDirection = Direction.None;

			// Only values below None are rotated, and the sum of the two enum values wraps at 4.
			// Example: value 3 plus relative 2 gives 5 % 4 = 1.
			if (originalDirection < Direction.None)
			{
				newDirection = (Direction) (((int) originalDirection + (int) relativeDirection) % 4);
			}

			return newDirection;
		}

		public static RelativeDirection GetRelativeDirection(Direction referenceDirection, Direction newDirection)
		{
			// Adding 4 keeps the dividend non-negative, so % never yields a negative result.
			// Example: reference 3 and new 1 give (1 - 3 + 4) % 4 = 2, and rotating 3 by 2 in
			// TransformDirection gives 1 back.
			int diff = ((int)newDirection - (int)referenceDirection + 4) % 4;
			return (RelativeDirection) diff;
		}

		private static Pos2d[] DirectionOffset =
		{
			new Pos2d(0, 1),	// North
			new Pos2d(1, 0),	// East
			new Pos2d(0, -1),	// South
			new Pos2d(-1, 0),	// West
			new Pos2d(0, 0),	// Direction.None
			new Pos2d(0, 0)		// RelativeDirection.None
		};
	}
}
