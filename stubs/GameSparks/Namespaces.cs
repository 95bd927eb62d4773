// Stand-in for a GameSparks SDK namespace that src/Scripts/GameSparkServer.cs imports but takes nothing from
// (a namespace of a referenced assembly exists only through a public type in it).
namespace GameSparks.Api.Messages.InternalMessages
{
    public static class NamespaceMarker { }
}
