using UnityEngine;
using Rewired;

namespace Rewired.UI.ControlMapper {

	/// <summary>
	/// Stores information about the button on a UIElementInfo element.
	/// </summary>
	[AddComponentMenu("")] // Hide from menu
	public class ButtonInfo : UIElementInfo {

	}

}
