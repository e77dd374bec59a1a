/*
 * Sort-column state for the battle-end unit list. One column type is active at a time. Its header
 * shows a direction while the others show none. Clicking the active column cycles its direction,
 * and clicking another column switches to it. Every change asks the parent list to rebuild.
 */
using System;
using UnityEngine;

namespace UI.Battle.Window.BattleEnd.Units
{
	public class Sorting : MonoBehaviour
	{
		public enum EType
		{
			None,
			Name,
			Soldiers,
			Kills,
			Losses
		}

		[SerializeField] private EType defaultSorting;

		[SerializeField] private SortingHeader nameSorting;
		[SerializeField] private SortingHeader soldiersSorting;
		[SerializeField] private SortingHeader killsSorting;
		[SerializeField] private SortingHeader lossesSorting;

		private EType type;

		private void Awake()
		{
			Type = defaultSorting;
			type = EType.Kills;
			// Applies to the header of whichever type is current at this point.
			Direction = SortingHeader.EDirection.Negative;
			UpdateSorting();
		}

		public EType Type
		{
			get { return type; }
			set
			{
				// The same type causes no header reset and no list refresh.
				if( type == value )
				{
					return;
				}
				type = value;
				// The newly chosen column starts ascending, and every other header is cleared.
				nameSorting.Direction = (type == EType.Name) ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
				soldiersSorting.Direction = (type == EType.Soldiers) ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
				killsSorting.Direction = (type == EType.Kills) ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
				lossesSorting.Direction = (type == EType.Losses) ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
				UpdateSorting();
			}
		}

		/// <summary>
		/// Maps a type to its header; None yields null, and unknown values throw.
		/// </summary>
		private SortingHeader GetHeader( EType type )
		{
			switch( type )
			{
				case EType.Name:
					return nameSorting;
				case EType.Soldiers:
					return soldiersSorting;
				case EType.Kills:
					return killsSorting;
				case EType.Losses:
					return lossesSorting;
				case EType.None:
					return null;
				default:
					throw new Exception( "Unknown sorting type: " + type );
			}
		}

		public SortingHeader.EDirection Direction
		{
			get
			{
				SortingHeader sortingHeader = GetHeader( type );

				// With no active column, the direction reads as None.
				return ( sortingHeader != null ) ? sortingHeader.Direction : SortingHeader.EDirection.None;
			}
			set
			{
				SortingHeader sortingHeader = GetHeader( type );
				// Writes only when the value differs, and does nothing when no column is active.
				if( sortingHeader != null && sortingHeader.Direction != value )
				{
					sortingHeader.Direction = value;
				}
			}
		}

		public void OnNameClick()
		{
			// The active column cycles direction and refreshes itself; the Type setter would
			// return early here.
			if( type == EType.Name )
			{
				nameSorting.NextDirection();
				UpdateSorting();
			}
			else
			{
				Type = EType.Name;
			}
		}

		public void OnSoldiersClick()
		{
			if( type == EType.Soldiers )
			{
				soldiersSorting.NextDirection();
				UpdateSorting();
			}
			else
			{
				Type = EType.Soldiers;
			}
		}

		public void OnKillsClick()
		{
			if( type == EType.Kills )
			{
				killsSorting.NextDirection();
				UpdateSorting();
			}
			else
			{
				Type = EType.Kills;
			}
		}

		public void OnLossesClick()
		{
			if( type == EType.Losses )
			{
				lossesSorting.NextDirection();
				UpdateSorting();
			}
			else
			{
				Type = EType.Losses;
			}
		}

		/// <summary>
		/// Rebuilds the list through the nearest parent RootController.
		/// </summary>
		private void UpdateSorting()
		{
			GetComponentInParent<RootController>().UpdateList();
		}
	}
}
