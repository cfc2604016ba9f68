using UnityEngine;
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper {
	/// <summary>
	/// Adds a method to force the canvas to refresh its scale.
	/// </summary>
	[AddComponentMenu("")] // Hide from menu
	public class CanvasScalerExt : CanvasScaler {

		/// <summary>
		/// Calls CanvasScaler's protected Handle to recompute the scale now.
		/// </summary>
		public void ForceRefresh() {
			Handle();
        }

    }

}
