/*
 * Holds one buff on an entity with its local id, kind, duration and source entity.
 */
namespace Simulation
{
	public class BuffState
	{
		public int LocalId;
		public Buff Type;
		public int Duration;
		public string SourceEntity = "<Unknown>";

		public BuffState()
		{
		}
	}
}
