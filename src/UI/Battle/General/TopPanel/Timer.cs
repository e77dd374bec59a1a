/*
 * Shows the current battle time, day, month and year, and tints the time bar in the player's color
 * on the left and the opponent's on the right. Each frame it compares every field with the last
 * printed value and rewrites only the text that changed.
 */
using GOAP;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.TopPanel {
  public class Timer : MonoBehaviour {
    [SerializeField]
    Text dayText;
    [SerializeField]
    Text yearText;
    [SerializeField]
    Text monthText;
    [SerializeField]
    Text timeText;
    [SerializeField]
    Image timeProgress;
    [SerializeField]
    Image timeProgressRight;
    [SerializeField]
    Image timeProgressSeparator;
    [SerializeField]
    Color northColor;
    [SerializeField]
    Color southColor;

    /// <summary>
    /// Start at -1 so the first Update, called from Awake, fills every label.
    /// </summary>
    int printedMinute = -1;
    int printedHour = -1;
    int printedDay = -1;
    int printedMonth = -1;
    int printedYear = -1;

    protected void Awake() {
      timeProgress.color = RuntimeVars.playerSide == ESide.North ? northColor : southColor;
      timeProgressRight.color = RuntimeVars.playerSide == ESide.North ? southColor : northColor;
      Update();
    }

    protected void Update() {
      var curTime = BattleLogic.instance.BattleTime;
      var min = curTime.Minute;
      var hour = curTime.Hour;
      if ((min != printedMinute) || (hour != printedHour)) {
        printedMinute = min;
        printedHour = hour;
        // Hours have no padding and minutes have two digits, giving 9:05.
        timeText.text = string.Format("{0:D1}:{1:D2}", printedHour, printedMinute);
      }

      var year = curTime.Year;
      if (year != printedYear) {
        printedYear = year;
        yearText.text = printedYear.ToString();
      }

      var month = curTime.Month;
      if (month != printedMonth) {
        printedMonth = month;
        monthText.text = curTime.ToString("MMMM");
      }

      var day = curTime.Day;
      if (day != printedDay) {
        printedDay = day;
        dayText.text = printedDay.ToString();
      }
    }

    public void Destroy() {
      Destroy(gameObject);
    }
  }
}
