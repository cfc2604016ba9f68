/*
 * Gives each present a random recolorA from four fixed colors on every enable. Range's exclusive
 * max lets every entry be chosen.
 */
using UnityEngine;

public class ChristmasPresent : MonoBehaviour {

	private static readonly Color[] ColorOptions = {
		ColorFunctions.HexToColor("C40100"),
		ColorFunctions.HexToColor("8E1092"),
		ColorFunctions.HexToColor("D8CD0D"),
		ColorFunctions.HexToColor("2E4BCA")
	};

	void OnEnable () {
		SpriteFX spriteFX = Require.Component<SpriteFX>(this);
		spriteFX.recolorA = ColorOptions[Random.Range(0, ColorOptions.Length)];
	}
	
}
