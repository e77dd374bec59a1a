namespace UI
{
	/// <summary>
	/// The look a UIButton shows. Normal is the starting state.
	/// </summary>
	public enum EButtonState
	{
		Normal,
		Over,
		Down,
		Locked
	}
}
