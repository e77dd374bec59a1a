/*
 * Drives a stack of up to five choice slots. Slots 1–3 show text, slot 4 shows a side sprite and
 * slot 5 shows a rank sprite chosen by the player's side. Post switches a slot on and fills it,
 * and Hide switches the same slot off by id.
 */
using UnityEngine;
using UnityEngine.UI;

public class StackPanel : MonoBehaviour
{
	[SerializeField]
	private GameObject choice1;
	[SerializeField]
	private Text choice1Text;
	[SerializeField]
	private GameObject choice2;
	[SerializeField]
	private Text choice2Text;
	[SerializeField]
	private GameObject choice3;
	[SerializeField]
	private Text choice3Text;
	[SerializeField]
	private GameObject choice4;
	[SerializeField]
	private Image choice4Image;
	[SerializeField]
	private Sprite[] sides;
	[SerializeField]
	private GameObject choice5;
	[SerializeField]
	private Image choice5Image;
	[SerializeField]
	private Sprite[] ranksNorth;
	[SerializeField]
	private Sprite[] rankSouth;

	/// <summary>
	/// Ids outside 1–5 are ignored without any log.
	/// </summary>
	public void Hide(int id)
	{
		switch (id)
		{
		case 1:
			choice1.gameObject.SetActive(false);
			break;
		case 2:
			choice2.gameObject.SetActive(false);
			break;
		case 3:
			choice3.gameObject.SetActive(false);
			break;
		case 4:
			choice4.gameObject.SetActive(false);
			break;
		case 5:
			choice5.gameObject.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// Only ids 1–3 take text. Any other id logs an error and changes nothing.
	/// </summary>
	public void Post(int id, string value)
	{
		switch (id)
		{
		case 1:
			choice1.gameObject.SetActive(true);
			choice1Text.text = value;
			break;
		case 2:
			choice2.gameObject.SetActive(true);
			choice2Text.text = value;
			break;
		case 3:
			choice3.gameObject.SetActive(true);
			choice3Text.text = value;
			break;
		default:
			Debug.LogError("Unknown id=" + id);
			break;
		}
	}

	/// <summary>
	/// The value is used directly as an array index, so it must be in range for the sides array (id
	/// 4) or for the chosen rank array (id 5).
	/// </summary>
	public void Post(int id, int value)
	{
		switch (id)
		{
		case 4:
			choice4.gameObject.SetActive(true);
			choice4Image.sprite = sides[value];
			break;
		case 5:
			choice5.gameObject.SetActive(true);
			// Any side other than North uses the south rank sprites.
			choice5Image.sprite = ((RuntimeVars.playerSide != ESide.North) ? rankSouth : ranksNorth)[value];
			break;
		default:
			Debug.LogError("Unknown id=" + id);
			break;
		}
	}
}
