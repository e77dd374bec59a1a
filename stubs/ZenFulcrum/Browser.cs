// Stand-in for ZenFulcrum Embedded Browser's Browser component, BrowserCursor and BrowserInputSettings. There is
// no browser engine and nothing is drawn: the browser keeps its URL, and a page counts as loaded as soon as the
// browser has woken.
using System;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
	public class Browser : MonoBehaviour
	{
		[SerializeField]
		string _url = string.Empty;

		[NonSerialized]
		bool ready;

		public string Url
		{
			get { return _url; }
			set { _url = value ?? string.Empty; }
		}

		public bool IsLoaded
		{
			get { return ready; }
		}

		void Awake()
		{
			ready = true;
		}
	}

	public class BrowserCursor
	{
	}

	[Serializable]
	public class BrowserInputSettings
	{
	}
}
