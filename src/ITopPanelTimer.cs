using I2.Loc;
using UI.Battle;

/// <summary>
/// Timer source for the top panel; the panel reads its state through these members.
/// </summary>
public interface ITopPanelTimer {
  float LeftSeconds { get; }// display time

  bool IsUIActive { get; }// in control panel UI IsActive

  bool DisableUI {get;}

  void InitUI ();
}
