/*
 * Shows the medals from the campaign's delayed reward one at a time. Init must run first: it
 * queues medal templates from the reward's static items and then its medal list, and reports
 * whether any were found. Open shows the first medal. Each key press then shows the next one, or
 * closes the window once the queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.NewMedal
{
	public class	RootController : Window
	{
		[SerializeField]
		private Image			medalSprite;
		[SerializeField]
		private Text			medalName;
		[SerializeField]
		private Text			medalDescription;


		List<MedalTemplate>		medals = new List<MedalTemplate>();

		public override void Open( WindowsController windowsController )
		{
			ShowMedal();

			base.Open( windowsController );
		}

		void Update()
		{
			if ( Input.anyKeyDown )
			{
				if ( medals.Count > 0 )
					ShowMedal();
				else
					Close();
			}
		}

		void	ShowMedal()
		{
			// Takes and removes the front of the queue, so it needs at least one queued medal; a
			// true result from Init ensures this for the call made in Open.
			MedalTemplate	medal = medals[ 0 ];

			medalSprite.sprite = medal.medalSprite;
			medalName.text = medal.Name;
			medalDescription.text = medal.Description;

			medals.RemoveAt( 0 );
		}

		public bool	Init()
		{
			medals.Clear();

			Campaign.DelayedReward	delayedReward = CampaignController.instance.delayedReward;

			{
				int		count = delayedReward.staticReward.Count;

				for ( int i = 0; i < count; i++ )
				{
					// Static reward items of other kinds yield null from the as-cast and are
					// skipped.
					RewardItem.Medal	medal = delayedReward.staticReward[ i ].item as RewardItem.Medal;

					if ( medal != null )
						medals.Add( medal.medalTemplate );
				}
			}

			{
				int		count = delayedReward.medals.Count;

				for ( int i = 0; i < count; i++ )
					medals.Add( delayedReward.medals[ i ] );
			}

			return medals.Count > 0;
		}
	}
}
