/*
 * Controls the new-brigade screen as a series of steps and shows one step panel at a time.
 * Enabling the screen starts at the kind choice. Init then creates the brigade data for the chosen
 * kind on the player's side, prepares the stats step and moves to it. The officer and weapon steps
 * work on the same brigade field. Destroy passes the call on to the stats and weapon steps.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UI.Shared.SelectOfficer;

namespace UI.Camp2D.Army.BrigadeNew
{
	public class RootController : MonoBehaviour
	{
		[SerializeField] private Header header;
		[SerializeField] private UI.Camp2D.Army.BrigadeNew.KindState.RootController kindState;
		public UI.Camp2D.Army.BrigadeNew.StatsState.RootController statsState;
		[SerializeField] private OfficerState.RootController officerState;
		public UI.Camp2D.Army.BrigadeNew.WeaponState.RootController weaponState;
	

		/// <summary>
		/// Null until Init creates it for the chosen kind.
		/// </summary>
		[NonSerializedAttribute] public BrigadeModelInitData brigade;

		EState state;

		#region MonoBehavour

		void OnEnable()
		{
			State = EState.Kind;
		}

		#endregion

		#region Methods

		public EState State
		{
			set
			{
				state = value;
				// Each state sets every panel explicitly, and the header shows only in the Stats,
				// Officer and Weapon steps.
				switch (state)
				{
					case EState.None:
						header.gameObject.SetActive(false);
						kindState.gameObject.SetActive(false);
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(false);
						weaponState.gameObject.SetActive(false);
						break;
					case EState.Kind:
						header.gameObject.SetActive(false);
						kindState.gameObject.SetActive(true);
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(false);
						weaponState.gameObject.SetActive(false);
						break;
					case EState.Stats:
						header.gameObject.SetActive(true);
						kindState.gameObject.SetActive(false);
						statsState.gameObject.SetActive(true);
						officerState.gameObject.SetActive(false);
						weaponState.gameObject.SetActive(false);
						break;
					case EState.Officer:
						header.gameObject.SetActive(true);
						kindState.gameObject.SetActive(false);
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(true);
						weaponState.gameObject.SetActive(false);
						break;
					case EState.Weapon:
						header.gameObject.SetActive(true);
						kindState.gameObject.SetActive(false);
						statsState.gameObject.SetActive(false);
						officerState.gameObject.SetActive(false);
						weaponState.gameObject.SetActive(true);
						break;
					default:
						// Reached only by a value outside the enum, such as one cast from an int.
						throw new Exception("Unknown state: " + state);
				}
			}
		}

	    public GOAP.UnitOfficer Officer
	    {
            get
            {
                return brigade.officer;
            }
	        set
	        {
	            brigade.officer = value;
	            // While the name is automatic it follows the officer's last name; once the player
	            // types a name, Header clears the flag and this renaming stops.
	            if (brigade.isNameAutomatic && brigade.officer != null)
	            {
	                brigade.name = brigade.officer.LastName;
                    header.UpdateContent();
                }
	        }
        }

		public void Init(EUnitKind kind)
		{
			switch (kind)
			{
				case EUnitKind.Cavalry:
					brigade = new CavalryModelInitData(RuntimeVars.playerSide);
					break;
				case EUnitKind.Artillery:
					brigade = new ArtilleryModelInitData(RuntimeVars.playerSide);
					break;
				case EUnitKind.Infantry:
					brigade = new InfantryModelInitData(RuntimeVars.playerSide);
					break;
				case EUnitKind.Skirmish:
					brigade = new SkirmisherModelInitData(RuntimeVars.playerSide);
					break;
				default:
					throw new Exception("Unknown unit kind: " + kind);
			}

			// The stats step is initialised for the new brigade before the switch makes it
			// visible.
			statsState.Init();
            State = EState.Stats;
		}

		public void Destroy()
		{
			statsState.Destroy();
			weaponState.Destroy();
    }

    #endregion

    public enum EState
		{
			None,
			Kind,
			Stats,
			Officer,
			Weapon
		}
	}
}
