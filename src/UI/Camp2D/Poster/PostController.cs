/*
 * Builds the poster window of enemy news after the last battle. Each Open destroys the rows
 * spawned earlier and adds dated notices: a message about the player's efficiency, a delivery
 * report and, unless the reinforcement type is SIZE, a recruitment report. Each notice is signed
 * with one of three enemy officer names. These names are generated at random only while
 * RuntimeVars.posterActivated is false; Init sets that flag, so later openings reuse the same
 * signatures. Any key press closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Poster
{
	/// <summary>
	/// One notice row with a message body, a signature and an optional date line.
	/// </summary>
	public class Element : MonoBehaviour
	{
		[SerializeField]
		Text			date;
		[SerializeField]
		Text			content;
		[SerializeField]
		Text			signature;

		public void		Init( string message, string signature, string date )
		{
			// A null or empty date hides the date text instead of showing a blank line.
			if ( string.IsNullOrEmpty( date ) )
			{
				this.date.gameObject.SetActive( false );
			}
			else
			{
				this.date.text = date;
				this.date.gameObject.SetActive( true );
			}

			this.signature.text = signature;
			content.text = message;

			GameObject		go = gameObject;

			// The row is activated only after all its texts are set.
			go.SetActive( true );
		}
	}

	public class	RootController : Window
	{
		[SerializeField]
		private RectTransform	elementPrefab;
		[SerializeField]
		private ScrollRect		scroll;


		List<Element>	elements = new List<Element>();

		public override void Open( WindowsController windowsController )
		{
			Init();

			base.Open( windowsController );
		}

		void Update()
		{
			if ( Input.anyKeyDown )
				Close();
		}

		void Init()
		{
			// 1 is the top of the normalized vertical range, so each opening starts scrolled to
			// the first notice.
			scroll.verticalNormalizedPosition = 1;

			int		i;

			// Rows from the previous opening are destroyed before the list is cleared, so notices
			// do not pile up across repeated Opens.
			for ( i = elements.Count - 1; i >= 0; --i )
				Destroy( elements[ i ].gameObject );

			elements.Clear();

			if ( !RuntimeVars.posterActivated )
			{
				// Random.Range with int arguments excludes the upper bound, so each rank is one of
				// the EOfficerRank values 3 to 6.
				EnemyArmyController.instance.Officer1 = I2.Loc.StaticKey.OfficerRank( (EOfficerRank)Random.Range( 3, 7 ) ) + " " + Config.officersSettings.GetRandomName() + " " + Config.officersSettings.GetRandomSurname();
				EnemyArmyController.instance.Officer2 = I2.Loc.StaticKey.OfficerRank( (EOfficerRank)Random.Range( 3, 7 ) ) + " " + Config.officersSettings.GetRandomName() + " " + Config.officersSettings.GetRandomSurname();
				EnemyArmyController.instance.Officer3 = I2.Loc.StaticKey.OfficerRank( (EOfficerRank)Random.Range( 3, 7 ) ) + " " + Config.officersSettings.GetRandomName() + " " + Config.officersSettings.GetRandomSurname();
			}

			FillMessage();
			FillDelivery();

			// With a SIZE reinforcement only the message and delivery notices are added.
			if ( EnemyArmyController.instance.Type != EnemyArmyController.eReinforcementType.SIZE )
				FillRecruitment();

			RuntimeVars.posterActivated = true;
		}

		void FillMessage()
		{
			// Notice dates are offsets from the last battle's date: the message is 7 days later,
			// the delivery 9 and the recruitment 12. The d/MM/yyyy format prints the day without a
			// leading zero.
			string			date = (CampaignController.instance.LastBattle.battleSettings.BattleDate.GetDateTime.AddDays( 7 )).ToString ("d/MM/yyyy");
			string			who = EnemyArmyController.instance.Officer1;
			ReportSettings.eReportType		reportType = CampaignController.instance.PlayerEfficiency;
			ReportSettings.Report			report = Config.gameSettings.reportSettings.GetMessageReport( reportType );
			string			landlord = PlayerController.instance.CommanderName;
			string			scenarioName = CampaignController.instance.LastBattle.battleSettings.BattleName;
			// A missing report gives the literal placeholder text. Otherwise the report's format
			// string gets the commander name as {0} and the battle name as {1}.
			string			message = report == null ? "report not found" : string.Format ( report.message, landlord, scenarioName );
			Element preview = UIUtil.AddElement<Element> (elements, elementPrefab);

			preview.Init (message, who, date);
		}

		void FillRecruitment()
		{
			string			date = (CampaignController.instance.LastBattle.battleSettings.BattleDate.GetDateTime.AddDays( 12 )).ToString ("d/MM/yyyy");
			string			who = EnemyArmyController.instance.Officer2;
			ReportSettings.Report		report = null;

			// Only more than 15000 switches to the large-reinforcement report; exactly 15000 still
			// uses the normal one. The count is passed to the format as {2}.
			if (EnemyArmyController.instance.LastReinforcement > 15000)
			{
				report = Config.gameSettings.reportSettings.GetLargeReinforcementReport ();
			}
			else
			{
				report = Config.gameSettings.reportSettings.GetReinforcementReport ();
			}

			string			comandor = PlayerController.instance.CommanderName;
			string			scenarioName = CampaignController.instance.LastBattle.battleSettings.BattleName;
			string			message = report == null ? "report not found" : string.Format ( report.message, comandor, scenarioName, EnemyArmyController.instance.LastReinforcement );
			Element preview = UIUtil.AddElement<Element> (elements, elementPrefab);

			preview.Init (message, who, date);
		}
			
		void FillDelivery()
		{
			string			date = (CampaignController.instance.LastBattle.battleSettings.BattleDate.GetDateTime.AddDays( 9 )).ToString ("d/MM/yyyy");
			ReportSettings.eReportType		reportType = ReportSettings.eReportType.ARMY;
			string			type = string.Empty;

			// The reinforcement type picks both the report type and the {2} text. VETERANS and
			// SIZE pass the amount after the int cast, while EXPERIENCE and TECHNOLOGY pass an
			// empty string. A type with no case keeps ARMY and an empty string.
			switch (EnemyArmyController.instance.Type) 
			{
				case EnemyArmyController.eReinforcementType.VETERANS: 
					reportType = ReportSettings.eReportType.VETERANS;
					type = GenerateVeterans((int) EnemyArmyController.instance.Amount);
					break;
				case EnemyArmyController.eReinforcementType.EXPERIENCE: 
					reportType = ReportSettings.eReportType.TRAINING;
					type = GenerateTraining();
					break;
				case EnemyArmyController.eReinforcementType.SIZE: 
					reportType = ReportSettings.eReportType.ARMY;
					type = GenerateSoldiers((int) EnemyArmyController.instance.Amount);
					break;
				case EnemyArmyController.eReinforcementType.TECHNOLOGY: 
					reportType = ReportSettings.eReportType.WEAPON;
					type = GenerateWeapon();
					break;
			}

			ReportSettings.Report		report = null;

			// Only a SIZE reinforcement whose amount is above 17000 after the int cast uses the
			// large-reinforcement report; every other case asks for the delivery report of the
			// chosen type.
			if (EnemyArmyController.instance.Type == EnemyArmyController.eReinforcementType.SIZE && (int) EnemyArmyController.instance.Amount > 17000)
			{
				report = Config.gameSettings.reportSettings.GetLargeReinforcementReport ();
			}
			else
			{
				report = Config.gameSettings.reportSettings.GetDeliveryReport (reportType);
			}
				
			string			comandor = PlayerController.instance.CommanderName;
			string			scenarioName = CampaignController.instance.LastBattle.battleSettings.BattleName;
			string			message = report == null ? "report not found" : string.Format( report.message, comandor, scenarioName, type );
			string			who = EnemyArmyController.instance.Officer3;
			Element preview = UIUtil.AddElement<Element> (elements, elementPrefab);

			preview.Init (message, who, date);
		}

		string	GenerateSoldiers (int amount)
		{
			return amount.ToString();
		}

		string	GenerateTraining ()
		{
			return string.Empty;
		}

		string	GenerateVeterans (int amount)
		{
			return amount.ToString();
		}

		string	GenerateWeapon ()
		{	
			return string.Empty;
		}
	}
}
