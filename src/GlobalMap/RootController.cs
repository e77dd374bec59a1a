/*
 * Scene singleton holding the map's battle markers and the HUD template they copy.
 */
using UnityEngine;

namespace GlobalMap
{
	public class RootController : MonoBehaviourSingleton<RootController>
	{
		public RectTransform markerHUD;

		private BattleMarker[] markers;

		protected override void Awake()
		{
			base.Awake();
			// Markers are collected once at Awake, so ones created later are not tracked.
			markers = FindObjectsOfType<BattleMarker>();
		}

		/// <summary>
		/// Linear search by GameObject name, returning the match with the highest index, or null
		/// when none is found.
		/// </summary>
		public BattleMarker GetMarker( string markerName )
		{
			for( int i = markers.Length - 1; i >= 0; --i )
			{
				BattleMarker marker = markers[i];
				if( marker.name == markerName )
				{
					return marker;
				}
			}

			return null;
		}

		public void HideMarkers()
		{
			for( int i = markers.Length - 1; i >= 0; --i )
			{
				markers[i].State = BattleMarker.EState.Hidden;
			}
		}
	}
}
