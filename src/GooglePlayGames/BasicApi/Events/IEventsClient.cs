#if (UNITY_ANDROID || UNITY_IPHONE)
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
	/// <summary>
	/// Interface for interacting with players own events.
	/// </summary>
	public interface IEventsClient
	{
		/// <summary>
		/// Fetches all the events of the player.
		/// </summary>
        /// <param name="source">Data source to use (cache or network).</param>
        /// <param name="callback">Callback.</param>
        void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

		/// <summary>
		/// Fetchs a single event of the player.
		/// </summary>
        /// <param name="source">Data source to use (cache or network).</param>
		/// <param name="eventId">Event identifier.</param>
        /// <param name="callback">Callback.</param>
		void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

		/// <summary>
		/// Increments the event by the steps specified.
		/// </summary>
		/// <param name="eventId">Event identifier.</param>
		/// <param name="stepsToIncrement">Steps to increment.</param>
		void IncrementEvent(string eventId, uint stepsToIncrement);
	}
}
#endif
