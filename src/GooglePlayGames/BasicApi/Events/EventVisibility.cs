#if !PLATFORM_IOS
namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
	/// Event visibility enum.
    /// <para>
    /// Used to filter out Hidden events.
    /// </para>
	/// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// Hidden event.
        /// </summary>
        Hidden =	1, //UNMANAGED
        /// <summary>
        /// Revealed event.
        /// </summary>
        Revealed =	2, //UNMANAGED
    }
}
#endif
