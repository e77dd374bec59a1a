namespace UI
{
	/// <summary>
	/// IDs of the atlases that UIAtlasManager holds.
	/// </summary>
	public static class GUIElement
	{
		public static class eType
		{
			public const int COMMON = 1;
		}
	}
}
