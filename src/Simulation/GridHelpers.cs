/*
 * Answers grid questions against rectangles stored on the game state. Each team area is one
 * min/max corner pair, and each zone area is a flat list of min/max corner pairs.
 * GetZoneFromPosition finds a tile's single Zone, while GetTargetZoneFlagsFromPosition builds the
 * bitmask that CombatHelpers tests with 1 << zone. All bounds checks here include both corners.
 */
using System.Collections.Generic;

namespace Simulation
{
	public class GridHelpers
	{
		public static bool IsWithinTeamArea(GameState state, Pos2d position, Team team)
		{
			return IsWithinTeamArea(state, position.X, position.Z, team);
		}

		public static bool IsWithinTeamArea(GameState state, int x, int z, Team team)
		{
			if (z < GetTeamAreaMinZ(state, team)) return false;
			if (z > GetTeamAreaMaxZ(state, team)) return false;
			if (x < GetTeamAreaMinX(state, team)) return false;
			if (x > GetTeamAreaMaxX(state, team)) return false;

			return true;
		}

		public static List<Pos2d> GetTilesOfTeam(GameState state, Team team, bool allowOccupied)
		{
			List<Pos2d> result = new List<Pos2d>();

			// x is the outer loop, so tiles come out column by column: an area from (0,0) to (1,1)
			// yields (0,0), (0,1), (1,0), (1,1). Occupied tiles are dropped only when
			// allowOccupied is false.
			for (int x = GetTeamAreaMinX(state, team); x <= GetTeamAreaMaxX(state, team); x++)
			{
				for (int z = GetTeamAreaMinZ(state, team); z <= GetTeamAreaMaxZ(state, team); z++)
				{
					if (!allowOccupied && state.Occupied[x, z])
					{
						continue;
					}
					result.Add(new Pos2d(x, z));
				}
			}

			return result;
		}
		
		public static Pos2d[][][] GetZoneAreas(GameState state)
		{
			// Returns the state's own jagged array, so writes through the result change the game
			// state.
			return state.ZoneArea;
		}
		
		public static Pos2d[][] GetZoneAreaOfTeam(GameState state, Team team)
		{
			return state.ZoneArea[(int)team];
		}

		public static Pos2d[] GetZoneAreaOfTeamOfType(GameState state, Team team, Zone zone)
		{
			return state.ZoneArea[(int)team][(int)zone];
		}
		
		public static int GetTeamForwardSignX(GameState state, Team team)
		{
			return state.TeamForwardSignX[(int)team];
		}

		// Checks the grid coordinate and returns the team whose area contains it
		public static Team GetTeamAreaFromGridPosition(int x, int z)
		{
			Team team = Team.None;

			// Reads the client's shared game state rather than a passed-in one. It returns the
			// first team in enum order, from Player up, whose area holds the tile, or None if no
			// team's does.
			for (Team checkTeam = Team.Player; checkTeam < Team.Count; checkTeam++)
			{
				if (IsWithinTeamArea(ClientState.Instance.Game, x, z, checkTeam))
				{
					team = checkTeam;
					break;
				}
			}

			return team;
		}
		
		public static int GetTeamAreaMinX(GameState state, Team team)
		{
			return state.TeamAreaMin[(int)team].X;
		}

		public static int GetTeamAreaMaxX(GameState state, Team team)
		{
			return state.TeamAreaMax[(int)team].X;
		}

		public static int GetTeamAreaMinZ(GameState state, Team team)
		{
			return state.TeamAreaMin[(int)team].Z;
		}
		
		public static int GetTeamAreaMaxZ(GameState state, Team team)
		{
			return state.TeamAreaMax[(int)team].Z;
		}

		public static Zone GetZoneFromPosition(GameState state, Team team, Pos2d position)
		{
			return GetZoneFromPosition(state, team, position.X, position.Z);
		}
		
		public static Zone GetZoneFromPosition(GameState state, Team team, int x, int z)
		{
			Pos2d[][] teamZoneArea = state.ZoneArea[(int)team];

			for (int i = 0; i < teamZoneArea.Length; i++)
			{
				Pos2d[] zoneArea = teamZoneArea[i];

				// Entries come in pairs, with k the min corner and k + 1 the max corner, so each
				// zone array needs an even length. The first matching zone index i is cast
				// straight to Zone.
				for (int k = 0; k < zoneArea.Length; k += 2)
				{
					var minBounds = zoneArea[k];
					var maxBounds = zoneArea[k + 1];
					if (minBounds.X <= x && maxBounds.X >= x &&
						minBounds.Z <= z && maxBounds.Z >= z)
					{
						return (Zone)i;
					}
				}
			}

			return Zone.None;
		}

		public static TargetZoneFlag GetTargetZoneFlagsFromPosition(GameState state, Team team, int x, int z)
		{
			TargetZoneFlag result = TargetZoneFlag.None;

			Pos2d[][] teamZoneArea = state.ZoneTargetArea[(int)team];
			for (int i = 0; i < teamZoneArea.Length; i++)
			{
				Pos2d[] zoneArea = teamZoneArea[i];
				
				for (int k = 0; k < zoneArea.Length; k += 2)
				{
					Pos2d minBounds = zoneArea[k];
					Pos2d maxBounds = zoneArea[k + 1];
					if (minBounds.X <= x && maxBounds.X >= x &&
						minBounds.Z <= z && maxBounds.Z >= z)
					{
						// Each zone i containing the tile sets bit i. The break skips only that
						// zone's remaining rectangles, so a tile in zones 0 and 2 gives 0b101 = 5.
						result |= (TargetZoneFlag)(1 << i);
						break;
					}
				}
			}

			return result;
		}

		public static Pos2d[] GetAffectedZoneTiles(GameState state, Team team, Pos2d position)
		{
			Zone zone = GetZoneFromPosition(state, team, position.X, position.Z);
			Pos2d[] zoneTiles = null;
			// Support zones use the owning team's target area, and every other zone uses the
			// opposing team's, at the same zone index. The result is that area's min/max corner
			// pairs, not individual tiles.
			if (zone == Zone.SupportLeft || zone == Zone.SupportRight)
			{
				zoneTiles = state.ZoneTargetArea[(int)team][(int)zone];
			}
			else
			{
				zoneTiles = state.ZoneTargetArea[(int)TeamHelpers.GetOpposingTeam(team)][(int)zone];
			}

			return zoneTiles;
		}
	}
}
