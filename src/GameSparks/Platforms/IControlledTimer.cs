/*
 * A timer whose progress is driven by explicit Update calls with a tick count.
 */
namespace GameSparks.Platforms {
    public interface IControlledTimer : IGameSparksTimer {
        void Update(long ticks);
    }
}
