namespace com.lordelix.TIAD.UI.Traps
{
    // GameScripts imports this namespace; nothing in it is used yet, and a namespace exists only
    // with a type in it.
    internal static class TrapsNamespace
    {
    }
}
