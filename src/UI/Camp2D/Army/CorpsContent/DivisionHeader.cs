/*
 * Heading of one division block. It shows the division's number and its officer's rank, or, with
 * no division, a "+" placeholder for creating the next division. Its Selected setter opens the
 * division info panel, or the new division panel for the placeholder. Clicks select the enclosing
 * DivisionElement, which forwards Selected back here.
 */
using GOAP;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	public class DivisionHeader : MouseOver, IPointerClickHandler, IEventSystemHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, iSelectable
	{
		[SerializeField]
		private Text numberText;
		[SerializeField]
		private Text divisionLabel;
		[SerializeField]
		private GameObject[] selectGO;
		[SerializeField]
		private Image kindImage;
		[SerializeField]
		private Image rankImage;
		[SerializeField]
		private GameObject rankGO;
		[SerializeField]
		private GameObject plusGO;
		[SerializeField]
		private GameObject noOfficerGo;
		private DivisionController division;
		private bool selected;
		private void Awake()
		{
			// The icon sprite comes from an entity whose name is the player side, the infantry
			// kind and "Division" joined together.
			this.kindImage.sprite = Entity.Load(RuntimeVars.playerSide.ToString() + EUnitKind.Infantry.ToString() + "Division").sprites.normalContrl;
		}
		public DivisionController Division
		{
			get
			{
				return this.division;
			}
			set
			{
				this.division = value;
				this.UpdateContent();
			}
		}
		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				// The early return keeps the panels from being filled again when the state has not
				// changed.
				if (this.selected == value)
				{
					return;
				}
				this.selected = value;
				for (int i = this.selectGO.Length - 1; i >= 0; i--)
				{
					this.selectGO[i].SetActive(this.selected);
				}
				// With no division, the new division panel is shown or hidden. Otherwise the
				// division info panel is filled with this division or hidden.
				if (this.division == null)
				{
					if (this.selected)
					{
						UI.Camp2D.Army.DivisionNew.RootController divisionNew = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.divisionNew;
						divisionNew.Init();
						divisionNew.gameObject.SetActive(true);
					}
					else
					{
						MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.divisionNew.gameObject.SetActive(false);
					}
				}
				else if (this.selected)
				{
					UI.Camp2D.Army.DivisionInfo.RootController divisionInfo = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.divisionInfo;
					divisionInfo.Init(this.division);
					divisionInfo.gameObject.SetActive(true);
				}
				else
				{
					MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.divisionInfo.gameObject.SetActive(false);
				}
			}
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			// The parent DivisionElement is selected rather than this header, so the corps content
			// root keeps one selection for the whole block.
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = base.GetComponentInParent<DivisionElement>();
			GlobalSoundManager.instance.PlayClickEffect();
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
		public void UpdateContent()
		{
			if (this.division == null)
			{
				this.numberText.enabled = false;
				this.divisionLabel.enabled = false;
				this.rankGO.SetActive(false);
				this.plusGO.SetActive(true);
				this.noOfficerGo.SetActive(false);
				// The placeholder shows the ordinal of the division it would create. Example: two
				// existing divisions give 3, shown as "3rd"; five give "6th". The label and the
				// number text are disabled here, so this text is set but not shown.
				int num = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps.divisions.Count + 1;
				int num2 = num;
				if (num2 != 1)
				{
					if (num2 != 2)
					{
						if (num2 != 3)
						{
							this.numberText.text = num + "th";
						}
						else
						{
							this.numberText.text = "3rd";
						}
					}
					else
					{
						this.numberText.text = "2nd";
					}
				}
				else
				{
					this.numberText.text = "1st";
				}
			}
			else
			{
				this.numberText.enabled = true;
				this.divisionLabel.enabled = true;
				this.plusGO.SetActive(false);
				UnitOfficer officer = this.division.officer;
				// The rank image is shown only for a living officer; otherwise the no-officer
				// marker is shown instead.
				bool flag = officer != null && !officer.dead;
				if (flag)
				{
					this.rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
				}
				this.rankGO.SetActive(flag);
				this.noOfficerGo.SetActive(!flag);
				this.numberText.text = this.division.NumberText;
			}
		}
	}
}
