using UnityEngine;

/// <summary>
/// A banner in the kingdom's colours, shown through the SpriteFX on its object. A solid banner is
/// one colour throughout; otherwise it carries both coat of arms colours. Inverted swaps which of
/// the two leads.
/// </summary>
public class Banner : MonoBehaviour
{
	public bool solid;
	public bool inverted;


	public void AssignColorAndPattern()
	{
		var coatOfArms = Managers.kingdom.coatOfArms;
		Color first = inverted ? coatOfArms.secondaryColor : coatOfArms.primaryColor;
		Color second = inverted ? coatOfArms.primaryColor : coatOfArms.secondaryColor;

		var spriteFX = Require.Component<SpriteFX>(this);
		spriteFX.recolorA = first;
		spriteFX.recolorB = solid ? first : second;
	}
}
