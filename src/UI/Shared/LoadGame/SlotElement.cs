/*
 * A row in the load-game list that shows one save's slot name, save date, in-game date and side
 * icon, and loads that save on a left double-click. Init fills the texts and icon from a
 * SummaryInfo, and a single left press makes the row the selected element of its parent
 * RootController. Load reads the save through Game.Load and then takes one of four paths: it
 * offers to delete an unreadable file, refuses a save flagged by CheckForDevelopment, starts the
 * game at once, or asks first when a CampaignController is running and finishes in OnLoadConfirm.
 * savedGame holds the loaded game only between Load and that confirmation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Save;

namespace UI.Shared.LoadGame
{
  public class SlotElement : MouseOver, IPointerClickHandler, iSelectable
  {
    [SerializeField] GameObject selectGO;
    [SerializeField] Text slotNameText;
    [SerializeField] Text timeText;
    [SerializeField] Text inGameTime;
    [SerializeField] Image sideImage;
    [SerializeField] Sprite[] side;

    string fileName;
    DateTime date;
    SummaryInfo summary;
    Game savedGame;

    public void Init(string fileName, DateTime date, SummaryInfo summary)
    {
      this.fileName = fileName;
      this.date = date;
      this.summary = summary;
      slotNameText.text = summary.slotName;
      timeText.text = date.ToString("dd/MM/yy HH:mm");
      // The side enum value indexes the side sprite array; a value outside the array leaves the
      // image's override sprite unchanged.
      if (((int)summary.side) >= 0 && ((int)summary.side) < side.Length)
        sideImage.overrideSprite = side[(int)summary.side];
      inGameTime.text = summary.inGameTime.ToString("d MMM yyyy");
    }

    public bool Selected
    {
      get
      {
        return selectGO.activeSelf;
      }
      set
      {
        // Skips SetActive when the selection marker already has the requested state.
        if (selectGO.activeSelf == value) return;
        selectGO.SetActive(value);
      }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
      base.OnPointerDown(eventData);
      if (eventData.button == PointerEventData.InputButton.Left)
        GetComponentInParent<RootController>().SelectedElement = this;
    }

    public void Load()
    {
      // A null result counts as an unreadable save, and the dialog's Ok button then deletes the
      // file through OnDeleteConfirm.
      savedGame = Game.Load(fileName);
      if (savedGame == null)
      {
        GlobalSoundManager.instance.PlayClickEffect();
        Controller.Current.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Shared/LoadGame/MessageCannotLoad"), EButton.Ok | EButton.Cancel, OnDeleteConfirm);
      }
      else if (savedGame.CheckForDevelopment())
      {
        GlobalSoundManager.instance.PlayClickEffect();
        Controller.Current.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Shared/LoadGame/MessageInDevelopment"), EButton.Ok, null);
        // Drops the rejected save so it is not held by the row.
        savedGame = null;
      }
      else if (CampaignController.instance == null)
      {
        // No campaign is running, so no progress can be lost and the save loads without asking.
        GlobalSoundManager.instance.PlayStartBattleEffect();
        LevelManager.LoadGame(savedGame);
      }
      else
        Controller.Current.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Shared/LoadGame/MessageProgressLost"), EButton.Ok | EButton.Cancel, OnLoadConfirm);
    }

    void OnDeleteConfirm(EButton button)
    {
      if (button == EButton.Ok)
      {
        // DeleteFile reports failure by returning an exception rather than throwing it; its
        // message is shown, and on success the parent list is rebuilt so the deleted row
        // disappears.
        var e = IOUtil.DeleteFile(fileName);
        if (e != null)
          Controller.Current.ShowConfirmation(e.Message, EButton.Ok, null);
        else
          GetComponentInParent<RootController>().UpdateList();
      }
    }

    void OnLoadConfirm(EButton button)
    {
      if (button == EButton.Ok)
        LevelManager.LoadGame(savedGame);
      // Cleared after both Ok and Cancel so the loaded game is not kept once the dialog closes.
      savedGame = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // A clickCount above 1 means a left double-click, while a single press only selects the row
      // through OnPointerDown.
      if (eventData.button == PointerEventData.InputButton.Left && eventData.clickCount > 1)
        Load();
    }

    public string FileName
    {
      get
      {
        return fileName;
      }
    }

    public DateTime Date
    {
      get
      {
        return date;
      }
    }

    public SummaryInfo Summary
    {
      get
      {
        return summary;
      }
    }
  }
}
