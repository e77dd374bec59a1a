/*
 * Switches the corps info page between its stats view and its officer view by keeping exactly one
 * of the two child panels active. It also holds the corps those panels read. Each time the page is
 * enabled it goes back to the stats view.
 */
using System;
using UnityEngine;

namespace UI.Camp2D.Army.CorpsInfo
{
	public class RootController : MonoBehaviour
	{
		public Header header;
		public StatsState.RootController statsState;
		public OfficerState.RootController officerState;
		/// <summary>
		/// Set through Init. The child panels read it in their own OnEnable, so it has to be set
		/// before the page is shown.
		/// </summary>
		[NonSerialized] public CorpsController corps;

		private EState state;

		private void OnEnable()
		{
			State = EState.Stats;
		}

		public EState State
		{
			set
			{
				state = value;
				switch (state)
				{
					case EState.None:
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(false);
						break;

					case EState.Stats:
						statsState.gameObject.SetActive(true);
						officerState.gameObject.SetActive(false);
						break;

					case EState.Officer:
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(true);
						break;

					default:
						throw new Exception("Unknown state: " + state);
				}
			}
		}

		public void Init(CorpsController corps)
		{
			this.corps = corps;
		}

		public enum EState
		{
			None,
			Stats,
			Officer
		}
	}
}
