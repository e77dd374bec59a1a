/*
 * One brigade row inside a division of the corps content page. Init loads the brigade data, either
 * from the player's brigades or from a unit in the multi-day controller. UpdateContent then draws
 * the name, strength, officer rank, kind icon, stars and markers. Clicking the row routes
 * selection through the corps content root, which calls the Selected setter; that setter opens or
 * closes the shared brigade info panel. Dragging one row onto another swaps the two brigades
 * between divisions when the target division is full. Any other drop is passed to the enclosing
 * DivisionElement.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	public class BrigadeElement : MouseOver, IDropHandler, IEventSystemHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, iSelectable, iSelectableElement
	{
		[SerializeField]
		private GameObject selectGO;
		[SerializeField]
		private Text brigadeName;
		[SerializeField]
		private Text soldiersLabel;
		[SerializeField]
		private Text soldiersCount;
		[SerializeField]
		private Image rankImage;
		[SerializeField]
		private Image kindImage;
		[SerializeField]
		private GameObject[] stars;
		[SerializeField]
		private GameObject perkAvailableGO;
		[SerializeField]
		private GameObject noOfficerGo;
		private BrigadeModelInitData brigade;
		/// <summary>
		/// Selection state is held by whether the highlight object is active. Selecting fills the
		/// brigade info panel with this brigade and shows it; deselecting hides the panel.
		/// </summary>
		public bool Selected
		{
			get
			{
				return this.selectGO.activeSelf;
			}
			set
			{
				// Returning early when nothing changes stops the info panel from being filled
				// again for a brigade that is already selected.
				if (this.selectGO.activeSelf == value)
				{
					return;
				}
				this.selectGO.SetActive(value);
				UI.Camp2D.Army.BrigadeInfo.RootController brigadeInfo = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeInfo;
				if (value)
				{
					brigadeInfo.Init(this.brigade);
				}
				brigadeInfo.gameObject.SetActive(value);
			}
		}
		public BrigadeModelInitData Brigade
		{
			get
			{
				return this.brigade;
			}
		}
		public void Init(uint brigadeID)
		{
			// With no multi-day controller the brigade comes from the player and the row is always
			// shown. Otherwise the row is hidden for a unit that is dead or captured.
			if (MultiDayController.instance == null)
			{
				this.brigade = PlayerController.instance.GetBrigade(brigadeID);
				this.UpdateContent();
				base.gameObject.SetActive(true);
				return;
			}
			BattleUnit unit = MultiDayController.instance.GetUnit(brigadeID);
			this.brigade = (BrigadeModelInitData)unit.initData;
			this.UpdateContent();
			base.gameObject.SetActive(unit.isAlive && !this.brigade.IsCaptured);
		}
		public void UpdateContent()
		{
			this.brigadeName.text = this.brigade.Name.ToUpper();
			// Artillery strength is counted in weapons and every other kind in hit points; the
			// label text comes from HpLabel to match.
			if (this.brigade.Kind == EUnitKind.Artillery)
			{
				this.soldiersCount.text = this.brigade.WeaponCount.ToString();
			}
			else
			{
				this.soldiersCount.text = this.brigade.IntHP.ToString();
			}
			this.soldiersLabel.text = StaticKey.Shared.HpLabel(this.brigade).ToUpper();
			if (this.brigade.Officer == null)
			{
				this.rankImage.gameObject.SetActive(false);
			}
			else
			{
				this.rankImage.gameObject.SetActive(true);
				this.rankImage.sprite = OfficerTemplate.GetRankImage(this.brigade.Officer.Rank, this.brigade.Side);
			}
			// Only cavalry can get another icon. Cavalry whose weapon melee damage is below
			// shockCavalryThreshold uses the carbine sprite, and everything else uses the normal
			// sprite.
			this.kindImage.sprite = ((this.brigade.Kind != EUnitKind.Cavalry) ? this.brigade.Sprites.normalContrl : ((this.brigade.Weapon.meleeDamage >= Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold) ? this.brigade.Sprites.normalContrl : this.brigade.Sprites.carbineCavalry));
			int stars = this.brigade.Stars;
			// Star i is lit when the brigade has more than i stars, so 2 stars lights indices 0
			// and 1.
			for (int i = this.stars.Length - 1; i >= 0; i--)
			{
				this.stars[i].SetActive(stars > i);
			}
			// The officer counts only when present and alive. The perk marker needs such an
			// officer and more stars than learned skills, for example 3 stars with 2 skills.
			bool flag = this.brigade.Officer != null && !this.brigade.Officer.dead;
			this.perkAvailableGO.SetActive(flag && stars > this.brigade.Skills.Length);
			this.noOfficerGo.SetActive(!flag);
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			// Only the left button selects a row.
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = this;
			if (CampSound.instance != null)
			{
				CampSound.instance.SelectUnit();
				CampSound.instance.FormLine();
			}
			if (this.brigade != null && AdviceManagerCamp.instance != null)
			{
				// Advice is posted only on the Army page. A missing officer comes first; otherwise
				// a pending skill triggers advice, but only while the brigade info stats view is
				// visible.
				if (MonoBehaviourSingleton<Camp2DUIController>.instance.CurrentPage == Camp2DUIController.EPage.Army)
				{
					if (this.brigade.Officer == null)
					{
						AdviceManagerCamp.instance.PostCampAdvice("officerDeath", true);
					}
					else if (this.brigade.Officer != null && this.brigade.Stars > this.brigade.Skills.Length && MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeInfo.statsState.gameObject.activeSelf)
					{
						AdviceManagerCamp.instance.PostCampAdvice("unitUpdate", true);
					}
				}
			}
		}
		public void OnBeginDrag(PointerEventData eventData)
		{
			Resources.Load<MouseCursor>("MouseCursors/DragAndDrop").Apply();
		}
		public void OnDrag(PointerEventData eventData)
		{
		}
		public void OnEndDrag(PointerEventData eventData)
		{
			UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
		/// <summary>
		/// Swap case: a brigade is dropped from a different division onto this one, and this
		/// division has an officer and is at or over brigade capacity. The two IDs trade places,
		/// each goes to the end of its new division's list, and both brigades have their skills
		/// reset. Both divisions are redrawn and the brigade that was dragged in is selected.
		/// </summary>
		public void OnDrop(PointerEventData eventData)
		{
			BrigadeElement component = eventData.pointerDrag.GetComponent<BrigadeElement>();
			DivisionElement componentInParent = base.GetComponentInParent<DivisionElement>();
			if (component != null)
			{
				DivisionController division = componentInParent.Division;
				if (division.officer != null && division.units.Count >= PlayerController.instance.ArmyCapacity.brigades)
				{
					DivisionElement componentInParent2 = component.GetComponentInParent<DivisionElement>();
					DivisionController division2 = componentInParent2.Division;
					if (division2.id != division.id)
					{
						UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
						// The selection is cleared before the lists change, so the old selected
						// row is never left pointing at a brigade that moved.
						MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = null;
						BrigadeModelInitData brigade = component.Brigade;
						uint iD = brigade.ID;
						division2.units.Remove(iD);
						division.units.Remove(this.brigade.ID);
						division.units.Add(iD);
						division2.units.Add(this.brigade.ID);
						brigade.UpdateSkills(null);
						this.brigade.UpdateSkills(null);
						componentInParent2.UpdateContent();
						componentInParent.UpdateContent();
						componentInParent.SelectBrigade(iD);
						return;
					}
				}
			}
			// Every other case, including a drop within the same division, falls back to the
			// division's own drop handling.
			componentInParent.OnDrop(eventData);
		}
	}
}
