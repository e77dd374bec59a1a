using System;
using System.Collections.Generic;

namespace UI
{
	/// <summary>
	/// A bitmap font of one size. kernings holds triples of first char, second char and amount.
	/// Lookups are built on first use.
	/// </summary>
	[Serializable]
	public class UIFontData
	{
		public string name;
		public int size;
		public UIFontChar[] chars;
		public int[] kernings;
		
		[NonSerialized]
		private Dictionary<int, UIFontChar> _chars;
		[NonSerialized]
		private Dictionary<int, int> _kernings;
		
		/// <summary>
		/// A character the font does not have is shown as a space.
		/// </summary>
		public UIFontChar GetChar(char c)
		{
			if(_chars==null)
			{
				_chars = new Dictionary<int, UIFontChar>(chars.Length);
				for(int i = 0; i < chars.Length; i++)
				{
					_chars[chars[i].id] = chars[i];
				}
			}
			UIFontChar fontChar;
			if(_chars.TryGetValue(c, out fontChar)) return fontChar;
			return _chars[' '];
		}
		
		public int GetKerningPair(int first, int second)
		{
			if(_kernings==null)
			{
				_kernings = new Dictionary<int, int>();
				if(kernings!=null)
				{
					for(int i = 0; i + 2 < kernings.Length; i += 3)
					{
						_kernings[(kernings[i] << 16) | kernings[i + 1]] = kernings[i + 2];
					}
				}
			}
			int amount;
			_kernings.TryGetValue((first << 16) | second, out amount);
			return amount;
		}
	}
}
