// Stand-in for the GameSparks SDK's GameSparks.Platforms.IGameSparksTimer (src's IControlledTimer extends it; no member of it is called).
namespace GameSparks.Platforms
{
    public interface IGameSparksTimer { }
}
