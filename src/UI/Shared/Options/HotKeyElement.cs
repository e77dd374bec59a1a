/*
 * One binding cell that stores a KeyCode and shows its name, or "PRESS KEY" while selected. A left
 * press makes it the parent Controls' SelectedElement, and Controls then assigns Key from the next
 * key press; a key taken by another action shows as None.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.Options
{
  public class HotKeyElement : MonoBehaviour, IPointerDownHandler, iSelectable
  {
    [SerializeField] Text text;

    bool selected;
    KeyCode key;

    public bool Selected
    {
      get
      {
        return selected;
      }
      set
      {
        if (selected == value) return;
        selected = value;
        UpdateText();
      }
    }

    public KeyCode Key
    {
      get
      {
        return key;
      }
      set
      {
        key = value;
        UpdateText();
      }
    }

    void UpdateText()
    {
      text.text = selected ? "PRESS KEY" : key.ToString();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (eventData.button == PointerEventData.InputButton.Left)
        GetComponentInParent<Controls>().SelectedElement = this;
    }
  }
}
