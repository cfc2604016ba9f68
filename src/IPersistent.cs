using System;
using System.Linq;

/// <summary>
/// Persistent keyword used to store/retrieve data to/from the user data file
/// All persistent objects should have a copy of those two methods.
/// </summary>
public interface IPersistent {

	/// <summary>
	/// Gets component game data embedded in object for save file storage.
	/// </summary>
	/// <returns> Save object data.</returns>
	Object RetrieveData();

	/// <summary>
	/// Retrieve game component data from save file. Object should store it's own data fields.
	/// </summary>
	/// <param name="data"> Save file data retrieved for object. </param>
	void ApplyData(Object data);
}
