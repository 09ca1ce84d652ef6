/*
 * A web socket with an id whose open, close, error and message events are raised by Trigger calls
 * and Update polling.
 */
namespace GameSparks.Platforms {
    public interface IControlledWebSocket : IGameSparksWebSocket {
        int SocketId { get; }

        void TriggerOnClose();
        void TriggerOnOpen();
        void TriggerOnError(string message);
        void TriggerOnMessage(string message);

        bool Update();
    }
}
