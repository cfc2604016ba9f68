/*
 * Forwards pointer enter and exit, select and cancel events from a menu element to the Menu in its
 * parents, so every element shares the menu's sound dedupe and cancel priority.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuButtonEventHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, ICancelHandler
{
  private Menu _menu;

  void Awake()
  {
    _menu = Require.ComponentInParent<Menu>(this);
  }

	public void OnPointerEnter(PointerEventData eventData)
	{
    _menu.OnPointerEnter(eventData);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
    _menu.OnPointerExit(eventData);
	}

  public void OnSelect(BaseEventData eventData)
  {
    _menu.OnSelect(eventData);
  }

  public void OnCancel(BaseEventData eventData)
  {
    _menu.OnCancel();
  }
}
