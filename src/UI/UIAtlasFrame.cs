using System;

namespace UI
{
	/// <summary>
	/// A frame of an atlas, looked up by its file name, for example "ButtonBaseNormal_UpperLeft.png".
	/// </summary>
	[Serializable]
	public class UIAtlasFrame : UIFrame
	{
		public string name;
	}
}
