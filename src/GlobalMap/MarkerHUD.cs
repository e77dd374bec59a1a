/*
 * Screen-space label for a BattleMarker. Init fills in the name and battle-type icon and
 * subscribes to camera changes, which keep the label over the marker's world position. The State
 * setter shows, hides or animates the label and brings the selected one to the front. A left click
 * on an available label makes it the map's current marker.
 */
using Campaign;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GlobalMap
{
	public class MarkerHUD : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField] private Text nameText;
		[SerializeField] private Image battleTypeImg;
		[SerializeField] private Sprite mainBattleSprite;
		[SerializeField] private Sprite secondaryBattleSprite;

		[SerializeField] private RectTransform textBackground;

		/// <summary>
		/// Starts as Hidden, the enum's first value, until a state is assigned.
		/// </summary>
		private BattleMarker.EState state;

		private BattleMarker marker;

		private int stateID;
		private Animator animator;

		private void Awake()
		{
			stateID = Animator.StringToHash( "State" );
			animator = GetComponent<Animator>();
		}

		public void Init( BattleMarker marker )
		{
			this.marker = marker;

			nameText.text = marker.header;
			// The text background is fitted to the name's preferred width plus 4 pixels of
			// padding, measured with the label's text settings.
			TextGenerationSettings generationSettings = nameText.GetGenerationSettings( new Vector2( 165.0f, 0.0f ) );
			textBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, StringUtil.sharedTextGenerator.GetPreferredWidth( nameText.text, generationSettings ) + 4.0f );

			// Only Main and Secondary battle types are supported; any other value throws.
			switch( marker.BattleType )
			{
				case EBattleType.Main:
					battleTypeImg.sprite = mainBattleSprite;
					break;
				case EBattleType.Secondary:
					battleTypeImg.sprite = secondaryBattleSprite;
					break;
				default:
					throw new System.Exception( "Unknown battle type " + marker.BattleType );
			}

			// Subscribes and positions right away so the label starts over its marker.
			MonoBehaviourSingleton<CameraController>.instance.OnCameraChanged += OnCameraChanged;
			OnCameraChanged();
		}

		public void Start()
		{
			OnCameraChanged();
		}

		private void OnCameraChanged()
		{
			// Hidden labels are not moved, which saves the screen projection while invisible.
			if( state == BattleMarker.EState.Hidden )
			{
				return;
			}

			transform.position = Camera.main.WorldToScreenPoint( marker.transform.position );
		}

		public BattleMarker.EState State
		{
			get
			{
				return state;
			}
			set
			{
				// Repeated assignments are ignored, so the animator is not retriggered.
				if( state == value )
				{
					return;
				}
				state = value;

				switch( state )
				{
					case BattleMarker.EState.Hidden:
						gameObject.SetActive( false );
						break;
					case BattleMarker.EState.Available:
						gameObject.SetActive( true );
						// Animator parameter value 1 selects the available look and 2 the selected
						// one.
						animator.SetInteger( stateID, 1 );
						break;
					case BattleMarker.EState.Selected:
						gameObject.SetActive( true );
						animator.SetInteger( stateID, 2 );
						// The selected label becomes the last sibling so it draws over the others.
						transform.SetAsLastSibling();
						break;
					default:
						throw new System.Exception( "Unknown state " + state );
				}
			}
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			// Only available labels react; a selected label ignores clicks.
			if( eventData.button == PointerEventData.InputButton.Left && state == BattleMarker.EState.Available )
			{
				MonoBehaviourSingleton<Camp2DUIController>.instance.pages.map.CurrentMarker = marker;
				if( CampSound.instance != null )
				{
					CampSound.instance.SelectBattle();
				}
			}
		}
	}
}
