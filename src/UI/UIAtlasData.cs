using System;

namespace UI
{
	/// <summary>
	/// What an atlas texture holds: its named frames and its bitmap fonts.
	/// </summary>
	[Serializable]
	public class UIAtlasData
	{
		public UIAtlasFrame[] frames;
		public UIFontData[] fonts;
	}
}
