/// <summary>
/// Six train states with implicit values 0 to 5, Delay first and the default.
/// </summary>
public enum ETrainState {
  Delay,
  Arrive,
  Stop,
  OnPosition,
  Retreat,
  Dead,
}
