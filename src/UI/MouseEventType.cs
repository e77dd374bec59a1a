namespace UI
{
	/// <summary>
	/// Event IDs of the mouse events that UIMain dispatches.
	/// </summary>
	public enum MouseEventType
	{
		MOUSE_UP = 101,
		MOUSE_MOVE = 103
	}
}
