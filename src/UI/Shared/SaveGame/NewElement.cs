/*
 * The new-save row of the save-game list: the player types a slot name, and the row hands that
 * name and a fresh file name to the parent RootController. Init fills in a default name from the
 * current battle's name, or from the player side plus " camp" when neither a battle nor a
 * multi-day controller exists. The save button is enabled only while this row is selected and the
 * name is non-empty, and pressing Enter as editing ends saves at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.SaveGame
{
  public class NewElement : MonoBehaviour, IPointerDownHandler, iSelectable, ISelectableElement
  {
    [SerializeField] GameObject selectGO;
    [SerializeField] InputField nameInput;
    [SerializeField] RootController root;

    public bool Selected
    {
      get
      {
        return selectGO.activeSelf;
      }
      set
      {
        if (selectGO.activeSelf == value) return;
        selectGO.SetActive(value);
        // Deselecting always disables the button; selecting enables it only for a non-empty name.
        root.saveButton.interactable = value && !string.IsNullOrEmpty(nameInput.text);
      }
    }

    public void Init()
    {
      if (BattleController.instance != null)
        nameInput.text = CampaignController.instance.CurrentBattle.battleSettings.BattleName;
      else if (MultiDayController.instance == null)
        nameInput.text = RuntimeVars.playerSide.ToString() + " camp";
      else
        nameInput.text = CampaignController.instance.CurrentBattle.battleSettings.BattleName;
    }

    public void Select()
    {
      root.SelectedElement = this;
      EventSystem.current.SetSelectedGameObject(nameInput.gameObject);
    }

    public void OnEndEdit()
    {
      if (string.IsNullOrEmpty(nameInput.text)) return;
      // Only Enter or keypad Enter triggers a save; ending the edit any other way keeps the text
      // without saving.
      if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        root.Save();
    }

    public void OnNameChanged()
    {
      // Unlike the Selected setter, this does not check whether the row is selected.
      root.saveButton.interactable = !string.IsNullOrEmpty(nameInput.text);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (eventData.button == PointerEventData.InputButton.Left)
        root.SelectedElement = this;
    }

    public string SlotName
    {
      get
      {
        return nameInput.text;
      }
    }

    public string FileName
    {
      get
      {
        // Each read calls GetUniqueRandomFileName again, so a caller that needs one name should
        // read it once.
        return IOUtil.GetUniqueRandomFileName();
      }
    }

    public void SaveConfirm()
    {
      root.Save();
    }
  }
}
