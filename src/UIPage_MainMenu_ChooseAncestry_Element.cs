/*
 * List entry on the ancestry page that reacts to hover and click. Hovering makes it the page's
 * current element and posts its id and header text to a StackPanel found in the scene. A left
 * click plays a paper sound and advances the page. Every click logs a StartCampaign analytics
 * event built from the page's presentPage and this entry's choice.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseAncestry_Element : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler {
    public PlayerController.CommanderData commander;
    /// <summary>
    /// Sent to the StackPanel on hover; analytics use choice instead.
    /// </summary>
    public int id;

    [SerializeField]
    private Text header;
    /// <summary>
    /// Index 0, 1 or 2 into the option names logged for each page; other values log nothing.
    /// </summary>
    public int choice;

    public void OnPointerDown(PointerEventData eventData) { }

    public void OnPointerUp(PointerEventData eventData) { }

    #region IPointerEnterHandler Members

    public void OnPointerEnter(PointerEventData eventData) {
        GetComponentInParent<UIPage_MainMenu_ChooseAncestry>().CurrentElement = this;

        // FindObjectOfType searches the whole scene, so when no StackPanel exists the post is
        // simply skipped.
        var panel = FindObjectOfType<StackPanel>();
        if (panel != null) panel.Post(id, header.text);
    }

    #endregion

    #region IPointerClickHandler Members

    /// <summary>
    /// The page is found by walking up the hierarchy, so this entry must sit under a
    /// UIPage_MainMenu_ChooseAncestry.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        var panel = GetComponentInParent<UIPage_MainMenu_ChooseAncestry>();
        if (eventData.button == PointerEventData.InputButton.Left) {
            if(LobbySound.instance != null)
                LobbySound.instance.Paper();

            panel.OnNextClick();
        }

        // This switch sits outside the left-button check, so it runs for any pointer button. For
        // example, choice 1 on the WestPointAcademy page logs Strategic, and pages other than the
        // three listed log nothing.
        switch (panel.presentPage)
        {
            case MainMenuUIController.EPage.MexicanWar:
                switch (choice)
                {
                    case 0:
                        GAUtil.LogEvent("StartCampaign", "MexicanWar", "Artillery", 1);
                        break;
                    case 1:
                        GAUtil.LogEvent("StartCampaign", "MexicanWar", "Infantry", 1);
                        break;
                    case 2:
                        GAUtil.LogEvent("StartCampaign", "MexicanWar", "Cavalry", 1);
                        break;
                }
                break;
            case MainMenuUIController.EPage.WestPointAcademy:
                switch (choice)
                {
                    case 0:
                        GAUtil.LogEvent("StartCampaign", "WestPointAcademy", "Tactitian", 1);
                        break;
                    case 1:
                        GAUtil.LogEvent("StartCampaign", "WestPointAcademy", "Strategic", 1);
                        break;
                    case 2:
                        GAUtil.LogEvent("StartCampaign", "WestPointAcademy", "Logistics", 1);
                        break;
                }
                break;
            case MainMenuUIController.EPage.PeaceTime:
                switch (choice)
                {
                    case 0:
                        GAUtil.LogEvent("StartCampaign", "PeaceTime", "Army", 1);
                        break;
                    case 1:
                        GAUtil.LogEvent("StartCampaign", "PeaceTime", "Business", 1);
                        break;
                    case 2:
                        GAUtil.LogEvent("StartCampaign", "PeaceTime", "Politic", 1);
                        break;
                }
                break;
            default:
                break;
        }
    }

    #endregion
}
