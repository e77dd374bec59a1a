using System;

namespace UI
{
	/// <summary>
	/// One glyph of a bitmap font: its character code, its image and how far the pen moves after it.
	/// </summary>
	[Serializable]
	public class UIFontChar
	{
		public int id;
		public int advance;
		public UIFrame frame;
	}
}
