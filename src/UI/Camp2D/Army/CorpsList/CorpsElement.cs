/*
 * One corps entry in the army corps list. It shows the corps name, the commander portrait and a
 * marker for unpicked perks. A left click selects the entry and loads its corps into the content
 * page. Divisions and brigades dragged from the content page and dropped here are moved into this
 * corps. Selection goes through the list's SelectedElement, which sets Selected here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsList
{
	public class CorpsElement : MonoBehaviour, IDropHandler, IPointerClickHandler, iSelectable
	{
		[SerializeField] private Text corpsText;
		[SerializeField] private Text officerText;
		[SerializeField] private OfficerPortret portret;
		[SerializeField] private GameObject selectGO;
		[SerializeField] private GameObject perkAvailableGO;

		private CorpsController corps;

		public CorpsController Corps
		{
			get { return corps; }
			set
			{
				// Every assignment redraws the entry.
				corps = value;
				UpdateContent();
			}
		}

#region IDropHandler

		public void OnDrop(PointerEventData eventData)
		{
			CorpsContent.DivisionHeader division = eventData.pointerDrag.GetComponent<CorpsContent.DivisionHeader>();
			DivisionController divisionModel;
			if (division != null)
			{
				divisionModel = division.Division;
				if (divisionModel != null)
				{
					CorpsController originalCorps = ArmyOrderController.instance.GetDivisionCorps(divisionModel.id);
					// A division header dropped from another corps moves its division here.
					if (originalCorps.id != corps.id)
					{
						// At the division limit a message is shown and nothing moves.
						if (corps.divisions.Count >= PlayerController.instance.ArmyCapacity.divisions)
						{
							Camp2DUIController.instance.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Camp/Army/CorpsList/MessageDivisionsLimit"),
								EButton.Ok, null);
							return;
						}

						originalCorps.divisions.Remove(divisionModel);
						corps.divisions.Add(divisionModel);
						// The moved division's skills are recomputed with null. The content page's
						// Corps is then set to its current value so its setter runs again, and the
						// list is rebuilt.
						divisionModel.UpdateSkillsCamp(null);
						Camp2DUIController.instance.pages.army.corpsContent.Corps =
							Camp2DUIController.instance.pages.army.corpsContent.Corps;
						Camp2DUIController.instance.pages.army.corpsList.UpdateContent();
						// Resets the cursor to the system default after a handled drop.
						Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
						return;
					}
				}
			}

			// Reached when the drag is not a division header, or when its division already belongs
			// to this corps.
			CorpsContent.BrigadeElement brigade = eventData.pointerDrag.GetComponent<CorpsContent.BrigadeElement>();
			if (brigade != null)
			{
				CorpsContent.RootController brigadeRoot = brigade.GetComponentInParent<CorpsContent.RootController>();
				CorpsController originalCorps = brigadeRoot.Corps;
				// A brigade from another corps goes to the first division here that has an officer
				// and is under the brigade limit.
				if (originalCorps != corps)
				{
					for (int i = 0; i < corps.divisions.Count; i++)
					{
						DivisionController targetDivision = corps.divisions[i];
						if(targetDivision.officer == null || targetDivision.units.Count >= PlayerController.instance.ArmyCapacity.brigades)
							continue;

						CorpsContent.DivisionElement brigadeDivision = brigade.GetComponentInParent<CorpsContent.DivisionElement>();
						BrigadeModelInitData brigadeInit = brigade.Brigade;
						uint brigadeId = brigadeInit.ID;
						divisionModel = brigadeDivision.Division;
						// Moves the brigade id between the two unit lists, then recomputes the
						// brigade's skills with null.
						divisionModel.units.Remove(brigadeId);
						targetDivision.units.Add(brigadeId);
						brigadeInit.UpdateSkills(null);

						// The source division and the source corps are set again so their setters
						// run after the move, and the list is redrawn in between.
						brigadeDivision.Division = divisionModel;
						GetComponentInParent<RootController>().UpdateContent();
						brigadeRoot.Corps = originalCorps;
						Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
						return;
					}

					// No division here could take the brigade.
					Camp2DUIController.instance.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Camp/Army/CorpsList/MessageBrigadesLimit"), EButton.Ok, null);
					return;
				}
			}

			// Drops not handled here are passed on to the parent object's drop handler.
			ExecuteEvents.Execute(transform.parent.gameObject, eventData, ExecuteEvents.dropHandler);
		}

#endregion

#region IPointerClickHandler

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Camp2DUIController.instance.pages.army.corpsList.SelectedElement = this;
				Camp2DUIController.instance.pages.army.corpsContent.SelectCorps();

				if (CampSound.instance != null)
					CampSound.instance.Click();
			}
		}

#endregion

		#region iSelectable

		public bool Selected
		{
			get { return selectGO.activeSelf; }
			set
			{
				// There is no early return here because the list's SelectedElement already skips
				// repeat selections. Deselecting clears the content page, which is why the list
				// deselects the old entry before selecting the new one.
				selectGO.SetActive(value);
				Camp2DUIController.instance.pages.army.corpsContent.Corps = value ? corps : null;
			}
		}

#endregion

		public void UpdateContent()
		{
			GeneralModelInitData general = corps.Commander;
			GOAP.UnitOfficer officer = general.officer;

			if (officer == null)
			{
				officerText.gameObject.SetActive(false);
				portret.Hide();
				perkAvailableGO.SetActive(false);
			}
			else
			{
				StringUtil.FillWithOfficerName(officerText, officer.OfficerName.ToUpper());
				officerText.gameObject.SetActive(true);
				portret.Init(officer, general.Side);

				// A perk is waiting when the unlocked count exceeds the assigned perks. Rank index
				// 4 with minimum 2 gives 3 slots, so with 2 perks assigned the marker shows.
				bool skillToSelect = (int)officer.Rank - (int)Config.gameSettings.officer.minRank.corps + 1 >
				                     officer.corpsSkills.Count;
				perkAvailableGO.SetActive(skillToSelect);
				if (AdviceManagerCamp.instance != null)
				{
					// The general-update advice is posted only while the army page is current.
					if (skillToSelect && Camp2DUIController.instance.CurrentPage ==
					    Camp2DUIController.EPage.Army)
						AdviceManagerCamp.instance.PostCampAdvice("generalUpdate", true);
				}
			}

			corpsText.text = corps.CorpsName;
		}
	}
}
