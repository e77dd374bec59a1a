/*
 * Builds the mouse-over hint for an officer: a short rank abbreviation, the officer's first and
 * last name, and then either experience progress or a note that the top rank is reached. HintGO
 * reads the officer from the linked OfficerPanel, fills the shared text hint with the prepared
 * string and returns the hint's transform. When the panel has no officer it returns null.
 */
using GOAP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OfficerProgressToolip : MonoBehaviour, iMouseHint {
    public UI.Camp2D.Army.BrigadeInfo.StatsState.OfficerPanel officerPanel;


    public RectTransform HintGO {
        get {
            UnitOfficer officer = officerPanel.officer;
            if (officer == null) {
                return null;
            } else {
                MouseHint.TextHint hint = Camp2DUIController.instance.mouseHint.textHint;
                hint.UpdateHint(PrepareHint(officer), ESide.Any);
                return hint.rectTransform;
            }
        }
    }

    private string PrepareHint(UnitOfficer officer) {
        string name = string.Empty;
        // Each listed rank maps to its abbreviation; a rank missing from the switch leaves the
        // name empty and the hint starts with a blank.
        switch (officer.Rank) {
            case EOfficerRank.Captain:
                name = "Cpt";
                break;
            case EOfficerRank.Major:
                name = "Maj";
                break;
            case EOfficerRank.LtColonel:
                name = "Ltc";
                break;
            case EOfficerRank.Colonel:
                name = "Col";
                break;
            case EOfficerRank.BrigadierGeneral:
                name = "BG";
                break;
            case EOfficerRank.MajorGeneral:
                name = "MG";
                break;
            case EOfficerRank.LtGeneral:
                name = "LTG";
                break;
        }

        // LtGeneral is the only rank treated as the top. For lower ranks, Progress is scaled by
        // 100 and truncated by the int cast, so a Progress of 0.457 shows as 45/100.
        if (officer.Rank != EOfficerRank.LtGeneral) {
            return string.Format("<size=14>{0} {1} {2}\n\nExperience to next rank:\n {3}/100</size>", name, officer.FirstName, officer.LastName, (int)(officer.Progress * 100));
        } else {
            return string.Format("<size=14>{0} {1} {2}\n\nMax rank is achieved</size>", name, officer.FirstName, officer.LastName);
        }
    }
}
