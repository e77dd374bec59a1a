/*
 * Holds the player's campaign state (reputation, gold, recruits, brigades, weapon stock, officers,
 * medals and commander skills) in one nested Data object behind a static instance. Callers run
 * Init first, then read and change that state through the controller's properties and methods, and
 * Data.Write/Data(BinaryReader) turn it into a versioned binary save. Every nested record writes a
 * ushort version first and then its fields, and its reader must take them back in the same order.
 * Reputation, gold and recruit changes raise events only when the stored value actually changes.
 * Prices, army capacity and bonuses are computed on demand from the stored numbers, config tables
 * and CampaignController.instance.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;


public class PlayerController
{
	// ------------------ Static Instance and Data properties ------------------ //

	public static PlayerController instance;

	/// <summary>
	/// Saves a medal as its template's asset path; reading loads the template back through
	/// Resources.Load with that same string.
	/// </summary>
	[Serializable]
	public struct MedalRec
	{
		private const ushort VERSION = 0;

		public MedalTemplate template;

		/// <summary>
		/// Reads the version first and handles only version 0; any other version throws
		/// Save.NotSupportedVersion, so the stream position is left just after the version.
		/// </summary>
		public MedalRec ( BinaryReader r )
		{
			ushort version = r.ReadUInt16 ();
			switch ( version ) {
				case 0:
					template = Resources.Load <MedalTemplate> ( r.ReadString () );
					break;
				
				default:
					throw new Save.NotSupportedVersion ( "Not supported " + typeof( MedalRec ) + " version " + version );
			}
		}

		/// <summary>
		/// Field order here must match the version 0 branch of the reader: version, then asset
		/// path.
		/// </summary>
		public void Write ( BinaryWriter w ) 
		{
			w.Write ( VERSION );
			w.Write ( template.assetPath );
		}
	}

	/// <summary>
	/// Owned weapon entry: stockCount is what the player holds and shopCount is what the shop still
	/// offers; -1 (InfinityCount) in either means unlimited.
	/// </summary>
	[Serializable]
	public struct WeaponRec
	{
		private const ushort VERSION = 0;

		public WeaponTemplate template;
		public int stockCount;
		public int shopCount;
		
		/// <summary>
		/// Version 0 layout is the template asset path, then stockCount, then shopCount as Int32
		/// values, matching Write.
		/// </summary>
		public WeaponRec ( BinaryReader r )
		{
			ushort version = r.ReadUInt16 ();
			switch ( version ) {
				case 0:
					template = Resources.Load <WeaponTemplate> ( r.ReadString () );
					stockCount = r.ReadInt32();
					shopCount = r.ReadInt32();
					break;
				
				default:
					throw new Save.NotSupportedVersion ( "Not supported " + typeof( WeaponRec ) + " version " + version );
			}
		}
		
		/// <summary>
		/// Rounds up after the economy discount, e.g. price 100 with EconomyBonus 12.5 gives 100 *
		/// 0.875 = 87.5, which becomes 88.
		/// </summary>
		public int BuyPrice
		{
			get
			{
				return Mathf.CeilToInt ( template.price * (1f - PlayerController.instance.data.commander.EconomyBonus/100f) );
			}
		}
		/// <summary>
		/// Rounds down after adding the economy bonus to the campaign's sell multiplier, e.g. price
		/// 100, multiplier 0.5, bonus 10 gives floor(100 * 0.6) = 60.
		/// </summary>
		public int SellPrice
		{
			get
			{
				return Mathf.FloorToInt ( template.price * ( CampaignController.instance.CampSettings.sellCostMultiplier + PlayerController.instance.data.commander.EconomyBonus/100f) );
			}
		}
		public string StockCountText
		{
			get
			{
				return stockCount != -1 ? stockCount.ToString() : "Infinity";
			}
		}
		public string ShopCountText
		{
			get
			{
				return shopCount != -1 ? shopCount.ToString() : "Infinity";
			}
		}
		/// <summary>
		/// Returns -1 as soon as either count is infinite; otherwise it returns the plain sum, e.g.
		/// 3 in stock and 2 in the shop give 5.
		/// </summary>
		public int TotalCount
		{
			get
			{
				return stockCount == -1 || shopCount == -1 ? -1 : stockCount + shopCount;
			}
		}

		/// <summary>
		/// Any infinite side makes every request succeed; otherwise stock and shop together must
		/// reach count.
		/// </summary>
		public bool HasCount ( int count )
		{
			return stockCount == -1 || shopCount == -1 || stockCount + shopCount >= count;
		}

		public void Write ( BinaryWriter w )
		{
			w.Write ( VERSION );
			w.Write ( template.assetPath );
			w.Write ( stockCount );
			w.Write ( shopCount );
		}
	}

	/// <summary>
	/// Points spent in each commander skill; each bonus property turns one skill's points into a
	/// value using config tables.
	/// </summary>
	[Serializable]
	public struct CommanderData
	{
		private const ushort VERSION = 0;

		public int politics;
		public int economy;
		public int medicine;
		public int training;
		public int organization;
		public int logistics;
		public int reconnaissance;

		public CommanderData ( BinaryReader r )
		{
			ushort version = r.ReadUInt16 ();
			switch ( version ) {
				case 0:
					politics = r.ReadInt32();
					economy = r.ReadInt32();
					medicine = r.ReadInt32();
					training = r.ReadInt32();
					organization = r.ReadInt32();
					logistics = r.ReadInt32();
					reconnaissance = r.ReadInt32();
					break;
				
				default:
					throw new Save.NotSupportedVersion ( "Not supported " + typeof( CommanderData ) + " version " + version );
			}
		}

		public int TotalPoints
		{
			get
			{
				return politics + economy + medicine + training + organization + logistics + reconnaissance;
			}
		}

		/// <summary>
		/// Adds the first 'politics' entries of the config table, so each point adds that level's
		/// increment, e.g. 2 points with table [5, 3, 2] give 8. The point count must not exceed
		/// the table length or the index throws.
		/// </summary>
		public float PoliticsBonus
		{
			get
			{
				float[] values = Config.gameSettings.commander.politicBonus;
				float value = 0;
				for ( int i = 0; i < politics; i++ )
					value +=  values[i];
				return value;
			}
		}
		public float EconomyBonus
		{
			get
			{
				float[] values = Config.gameSettings.commander.economyBonus;
				float value = 0;
				for ( int i = 0; i < economy; i++ )
					value +=  values[i];
				return value;
			}
		}
		public float MedicineBonus
		{
			get
			{
				float[] values = Config.gameSettings.commander.medicineBonus;
				float value = 0;
				for ( int i = 0; i < medicine; i++ )
					value +=  values[i];
				return value;
			}
		}
		public float TrainingBonus
		{
			get
			{
				float[] values = Config.gameSettings.commander.trainingBonus;
				float value = 0;
				for ( int i = 0; i < training; i++ )
					value +=  values[i];
				return value;
			}
		}
		/// <summary>
		/// Same cumulative scheme as the float bonuses, but it adds ArmyCapacity values with their
		/// + operator, starting from a default ArmyCapacity.
		/// </summary>
		public ArmyCapacity OrganizationBonus
		{
			get
			{
				ArmyCapacity[] points = Config.gameSettings.commander.organizationBonus;
				ArmyCapacity value = new ArmyCapacity ();
				for ( int i = 0; i < organization; i++ )
					value += points[i];
				return value;
			}
		}
		public float LogisticsBonus
		{
			get
			{
				float[] values = Config.gameSettings.commander.logisticsBonus;
				float value = 0;
				for ( int i = 0; i < logistics; i++ )
					value +=  values[i];
				return value;
			}
		}
		/// <summary>
		/// Integer sum of the reconnaissance table; ReconnaissanceText expects the result to fall
		/// in 0..5.
		/// </summary>
		public int ReconnaissanceBonus
		{
			get
			{
				int[] values = Config.gameSettings.commander.reconnaissanceBonus;
				int value = 0;
				for ( int i = 0; i < reconnaissance; i++ )
					value +=  values[i];
				return value;
			}
		}
		/// <summary>
		/// Maps the summed reconnaissance level to a localized enemy-info description; a sum
		/// outside 0..5 throws instead of returning text.
		/// </summary>
		public string ReconnaissanceText
		{
			get
			{
				switch ( ReconnaissanceBonus )
				{
					case 0:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoNone" );
					case 1:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoTrivial" );
					case 2:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoBasic" );
					case 3:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoStandard" );
					case 4:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoAdvanced" );
					case 5:
						return I2.Loc.ScriptLocalization.Get ( "Shared/CommanderBonus/EnemyInfoFull" );
					default:
						throw new System.Exception ( "This should not happens. ReconnaissanceBonus=" + ReconnaissanceBonus );
				}
			}
		}

		/// <summary>
		/// Compares all seven skill fields. It is an overload taking CommanderData and does not
		/// replace object.Equals.
		/// </summary>
		public bool Equals ( CommanderData commander )
		{
			return politics == commander.politics
			&& economy == commander.economy
			&& medicine == commander.medicine
			&& training == commander.training
			&& organization == commander.organization
			&& logistics == commander.logistics
			&& reconnaissance == commander.reconnaissance;
		}

		public void Write ( BinaryWriter w )
		{
			w.Write ( VERSION );
			w.Write ( politics );
			w.Write ( economy );
			w.Write ( medicine );
			w.Write ( training );
			w.Write ( organization );
			w.Write ( logistics );
			w.Write ( reconnaissance );
		}

		/// <summary>
		/// Adds the two commanders skill by skill, e.g. for combining current points with newly
		/// allocated ones.
		/// </summary>
		public static CommanderData operator + ( CommanderData l, CommanderData r )
		{
			CommanderData result;
			result.politics = l.politics + r.politics;
			result.economy = l.economy + r.economy;
			result.medicine = l.medicine + r.medicine;
			result.training = l.training + r.training;
			result.organization = l.organization + r.organization;
			result.logistics = l.logistics + r.logistics;
			result.reconnaissance = l.reconnaissance + r.reconnaissance;
			return result;
		}
	}
	
	/// <summary>
	/// Mutable player state that the controller holds and that is cloned, built from campaign
	/// settings or loaded from a save.
	/// </summary>
	public class Data
	{
		/// <summary>
		/// Only version 4 is accepted by the reading constructor; Write always stamps this value.
		/// </summary>
		private const ushort VERSION = 4;

		public int				reputation;
		public int				gold;
		public int 				recruits;
		public BaseUnitData		recruitsData;
		public ArmyCapacity		armyCapacity;
		public List<BrigadeModelInitData>	brigades;
		public List<WeaponRec>	weapons;
		public List<GOAP.UnitOfficer> reserveOfficers;
		public List<GOAP.UnitOfficer> academyOfficers;
		public List<MedalRec>	medals;
		public CommanderData	commander;
		public int				commanderPoints;
		public string			commanderName;


		/// <summary>
		/// Fresh state: recruit stats come from the global recruits config, every list starts empty
		/// and the commander name is a placeholder.
		/// </summary>
		public Data ()
		{
			recruitsData = Config.gameSettings.recruitsSettings.stats;
			brigades = new List<BrigadeModelInitData> ();
			weapons = new List<WeaponRec> ();
			reserveOfficers = new List<GOAP.UnitOfficer> ();
			academyOfficers = new List<GOAP.UnitOfficer> ();
			medals = new List<MedalRec> ();
			commanderName = "CommanderName";
		}

		/// <summary>
		/// Brigades are cloned through CloneBrigade and officers through the UnitOfficer copy
		/// constructor, so changing them in the copy leaves the source alone. Weapon and medal
		/// records are structs added by value, but they still point to the same template assets.
		/// </summary>
		public Data ( Data cloneObject )
		{
			reputation = cloneObject.reputation;
			gold = cloneObject.gold;
			recruits = cloneObject.recruits;
			recruitsData = cloneObject.recruitsData;
			armyCapacity = cloneObject.armyCapacity;

			int count = cloneObject.brigades.Count;
			brigades = new List<BrigadeModelInitData> ( count );
			for ( int i = 0; i < count; i++ )
				brigades.Add ( cloneObject.brigades[i].CloneBrigade () );

			count = cloneObject.weapons.Count;
			weapons = new List<WeaponRec> ( count );
			for ( int i = 0; i < count; i++ )
				weapons.Add ( cloneObject.weapons[i] );

			count = cloneObject.reserveOfficers.Count;
			reserveOfficers = new List<GOAP.UnitOfficer>( count );
			for ( int i = 0; i < count; i++ )
				reserveOfficers.Add ( new GOAP.UnitOfficer( cloneObject.reserveOfficers[i] ) );

			count = cloneObject.academyOfficers.Count;
			academyOfficers = new List<GOAP.UnitOfficer>( count );
			for ( int i = 0; i < count; i++ )
				academyOfficers.Add ( new GOAP.UnitOfficer( cloneObject.academyOfficers[i] ) );

			count = cloneObject.medals.Count;
			medals = new List<MedalRec> ( count );
			for ( int i = 0; i < count; i++ )
				medals.Add ( cloneObject.medals[i] );
			
			commander = cloneObject.commander;
			commanderPoints = cloneObject.commanderPoints;
			commanderName = cloneObject.commanderName;
		}

		/// <summary>
		/// Starting state for a campaign. Every campaign weapon keeps its configured stock and
		/// starts with shopCount 0, and reserve officers are copied and inserted sorted by
		/// experience. Brigades, academy officers and medals start empty.
		/// </summary>
		public Data ( CampSettings camp )
		{
			reputation = camp.reputation;
			gold = camp.gold;
			recruits = camp.recruits;
			recruitsData = CampaignController.instance.CurrentRecruitsData;
			armyCapacity = camp.armyCapacity;
			brigades = new List<BrigadeModelInitData> ();

			var campWeapons = camp.shopSettings.weaponSettings.weapons;
			int count = campWeapons.Length;
			weapons = new List<WeaponRec> ( count );
			for ( int i = 0; i < count; i++ )
			{
				var weapon = campWeapons[i];
				WeaponRec rec;
				rec.template = weapon.template;
				rec.stockCount = weapon.stockCount;
				rec.shopCount = 0;
				weapons.Add ( rec );
			}

			count = camp.reserveOfficers.Length;
			reserveOfficers = new List<GOAP.UnitOfficer>( count );
			for ( int i = 0; i < count; i++ )
				GOAP.UnitOfficerUtil.AddSortedByExperience ( reserveOfficers, new GOAP.UnitOfficer( camp.reserveOfficers[i] ) );

			academyOfficers = new List<GOAP.UnitOfficer>();
			medals = new List<MedalRec>();
			commanderName = "CommanderName";
		}

		/// <summary>
		/// Any version other than 4 throws, so older save layouts are refused rather than read.
		/// </summary>
		public Data ( BinaryReader r )
		{
			ushort version = r.ReadUInt16 ();
			switch ( version ) {
				case 4:
					LoadCurrent ( r );
					break;

				default:
					throw new Save.NotSupportedVersion ( "Not supported " + GetType() + " version " + version );
			}
		}

		/// <summary>
		/// Reads scalars, recruit stats and capacity, then five lists each prefixed by an Int32
		/// count, then the commander fields. This order must stay exactly as Write produces it.
		/// </summary>
		private void LoadCurrent ( BinaryReader r )
		{
			reputation = r.ReadInt32 ();
			gold = r.ReadInt32 ();
			recruits = r.ReadInt32 ();
			recruitsData = new BaseUnitData( r );
			armyCapacity = new ArmyCapacity ( r );
			
			int count = r.ReadInt32 ();
			brigades = new List<BrigadeModelInitData> ( count );
			for ( int i = 0; i < count; i++ )
				brigades.Add ( r.ReadBrigadeModelInitData () );
			
			count = r.ReadInt32 ();
			weapons = new List<WeaponRec> ( count );
			for ( int i = 0; i < count; i++ )
				weapons.Add ( new WeaponRec ( r ) );
			
			count = r.ReadInt32 ();
			reserveOfficers = new List<GOAP.UnitOfficer> ( count );
			for ( int i = 0; i < count; i++ )
				reserveOfficers.Add ( new GOAP.UnitOfficer ( r ) );
			
			count = r.ReadInt32 ();
			academyOfficers = new List<GOAP.UnitOfficer> ( count );
			for ( int i = 0; i < count; i++ )
				academyOfficers.Add ( new GOAP.UnitOfficer ( r ) );
				
			count = r.ReadInt32 ();
			medals = new List<MedalRec> ( count );
			for ( int i = 0; i < count; i++ )
				medals.Add ( new MedalRec ( r ) );

			commander = new CommanderData ( r );
			commanderPoints = r.ReadInt32 ();
			commanderName = r.ReadString ();
		}

		/// <summary>
		/// Each list is written as its count followed by its items, in the same order LoadCurrent
		/// reads them back.
		/// </summary>
		public void Write ( BinaryWriter w )
		{
			w.Write ( VERSION );

			w.Write ( reputation );
			w.Write ( gold );
			w.Write ( recruits );
			recruitsData.Write ( w );
			armyCapacity.Write ( w );
			
			int count = brigades.Count;
			w.Write ( count );
			for ( int i = 0; i < count; i++ )
				w.Write ( brigades[i] );
			
			count = weapons.Count;
			w.Write ( count );
			for ( int i = 0; i < count; i++ )
				weapons[i].Write ( w );
			
			count = reserveOfficers.Count;
			w.Write ( count );
			for ( int i = 0; i < count; i++ )
				reserveOfficers[i].Write ( w );
			
			count = academyOfficers.Count;
			w.Write ( count );
			for ( int i = 0; i < count; i++ )
				academyOfficers[i].Write ( w );
			
			count = medals.Count;
			w.Write ( count );
			for ( int i = 0; i < count; i++ )
				medals[i].Write ( w );

			commander.Write ( w );

			w.Write ( commanderPoints );
			w.Write ( commanderName );
		}
	}


	// ------------------ Events ------------------ //

	public event Action<int>			OnReputationChanged;
	public event Action<int>			OnGoldChanged;
	public event Action<int>			OnRecruitsChanged;

	
	/// <summary>
	/// Upper bound used by the Reputation setter's clamp.
	/// </summary>
	public const int MAX_REPUTATION = 100;
	/// <summary>
	/// Marker value in WeaponRec counts meaning unlimited; purchase and stock changes skip counts
	/// holding it.
	/// </summary>
	public const int	InfinityCount = -1;

	// ------------------ Data ------------------ //
	
	private Data data;

	// ------------------ Construcror ------------------ //

	private PlayerController ( Data data )
	{
		// Stores a copy, so the caller's Data object stays separate from the controller's state.
		this.data = new Data ( data );
	}

	// ------------------ Init ------------------ //

	public static void Init ( Data data )
	{
		// The first call creates the singleton. Later calls keep the same instance, and so its
		// event subscribers, and only replace its data with a copy of the argument.
		if ( instance == null )
		{
			instance = new PlayerController ( data );

			Debug.Log ( "PlayerController <color=green> Inited </color>");
		}
		else
		{
			instance.data = new Data ( data );
		}
	}

	public void Destroy () 
	{
		// Only clears the static reference; a later Init creates a new controller without the old
		// event subscribers.
		instance = null;
	}

	// ------------------ Main properties ------------------ //

	public int				Reputation
	{
		get
		{
			return data.reputation;
		}
		set
		{
			// Clamps to 0..MAX_REPUTATION before comparing, so setting 150 while already at 100
			// changes nothing and raises no event.
			int newValue = Mathf.Clamp ( value, 0, MAX_REPUTATION );

			if ( newValue == data.reputation ) return;

			data.reputation = newValue;

			if ( OnReputationChanged != null )
				OnReputationChanged ( data.reputation );
		}
	}
	public int				Gold
	{
		get
		{
			return data.gold;
		}
		set
		{
			// No clamp here; callers such as BuyWeapon check the balance before subtracting.
			if ( data.gold == value ) return;

			data.gold = value;
			
			if ( OnGoldChanged != null )
				OnGoldChanged ( data.gold );
		}
	}
	public ArmyCapacity		ArmyCapacity
	{
		get
		{
			// Effective capacity is the stored base plus the campaign bonus plus the commander's
			// organization points.
			return data.armyCapacity + CampaignController.instance.CapacityBonus + data.commander.OrganizationBonus;
		}
	}
	public ArmyCapacity		MaxArmyCapacity
	{
		get
		{
			// Upper limit uses the config's maximum organization bonus in place of the commander's
			// current one and leaves out the campaign bonus.
			return data.armyCapacity + Config.gameSettings.commander.MaxOrganizationBonus;
		}
	}

	public Data				GetData ()
	{
		// Returns a copy, so edits to the result don't reach the controller; pass it back through
		// Init to apply them.
		return new Data ( data );
	}

	// Recruits
	
	public int Recruits 
	{
		get 
		{
			return data.recruits;
		} 
		set 
		{
			// The event fires only on a real change, with the new count.
			if ( data.recruits == value )
				return;

			data.recruits = value;

			if ( OnRecruitsChanged != null )
				OnRecruitsChanged ( data.recruits );
		}
	}
		
	/// <summary>
	/// Fills the localized hint template with five recruit stats, each clamped and then cut to an
	/// int.
	/// </summary>
	public string GenerateRecruitsData ()
	{
		return string.Format ( I2.Loc.ScriptLocalization.Get ( "Camp/HintRecruits" ),
			(int) data.recruitsData.EfficiencyClamped,
			(int) data.recruitsData.MoraleClamped,
			(int) data.recruitsData.StaminaClamped,
			(int) data.recruitsData.FirearmsClamped,
			(int) data.recruitsData.MeleeClamped
		);
	}

	public BaseUnitData RecruitsData
	{
		get
		{
			return data.recruitsData;
		}
	}

	public void AddRecruits ( BaseUnitData recruitsData, int count )
	{
		// Sum is passed the recruit count from before this call, so it has to run before Recruits
		// is increased.
		data.recruitsData.Sum ( data.recruits, recruitsData, count );
		this.Recruits += count;
	}
	
	// BRIGADE

	
	public void AddBrigade ( BrigadeModelInitData brigade )
	{		
		// Adds without checking for an existing id.
		Debug.Log ( "<color=white>PlayerController.AddBrigade</color> id=<color=yellow>" + brigade.id + "</color> strID=<color=yellow>" + brigade.strID + "</color>" );

		data.brigades.Add ( brigade );
	}


	public bool RemoveBrigade ( uint brigadeID )
	{
		// Scans from the end and removes only the first match found, so if an id appears twice the
		// later entry goes first.
		for ( int i = data.brigades.Count - 1; i >= 0; i-- )
		{
			var b = data.brigades [i];
			if ( b.id == brigadeID )
			{
				Debug.Log ( "<color=white>PlayerController.RemoveBrigade</color> id=<color=yellow>" + b.id + "</color> strID=<color=yellow>" + b.strID + "</color>" );
				data.brigades.RemoveAt( i );
				return true;
			}
		}
		return false;
	}

	public BrigadeModelInitData GetBrigade ( uint brigadeId )
	{
		// Linear search from the end; returns null when no brigade has this id.
		for ( int i = data.brigades.Count - 1; i >= 0; i-- )
		{
			if ( data.brigades [i].id == brigadeId )
				return data.brigades[i];
		}
		return null;
	}

	/// <summary>
	/// Returns null both when the id is missing and when the brigade found is not of type T.
	/// </summary>
	public T GetBrigade <T> ( uint brigadeId ) where T : BrigadeModelInitData
	{
		for ( int i = data.brigades.Count - 1; i >= 0; i-- )
		{
			if ( data.brigades [i].id == brigadeId )
				return data.brigades[i] as T;
		}
		return null;
	}

	public List<BrigadeModelInitData> GetBrigades ()
	{
		// Returns the live list, so changes made by callers go straight into the player's state.
		return data.brigades;
	}
	
	public void ResetBattleData ()
	{
		// Asks every brigade to reset its battle data.
		for ( int i = data.brigades.Count - 1; i >= 0; i-- )
		{
			data.brigades [i].ResetBattleData ();
		}
	}

	public void HealOfficers ()
	{
		// Clears the wounded flag on reserve officers only; academy officers are left unchanged.
		for ( int i = data.reserveOfficers.Count - 1; i >= 0; i-- )
		{
			data.reserveOfficers [i].wounded = false;
		}
	}

	public BrigadeModelInitData GetBrigade ( string strID )
	{
		for ( int i = data.brigades.Count - 1; i >= 0; i-- )
		{
			if ( data.brigades [i].strID == strID )
				return data.brigades[i];
		}
		return null;
	}

	/// <summary>
	/// Hit-point-weighted average of brigade start stats over the corps' own units and all its
	/// divisions' units, e.g. hp 100 at efficiency 50 and hp 300 at efficiency 70 give (5000 +
	/// 21000) / 400 = 65.
	/// </summary>
	public BaseUnitData CalcStartData ( CorpsController corps )
	{
		BaseUnitData summ;
		summ = new BaseUnitData ();

		float hpSumm = 0f;

		var brigades = corps.units;
		var it = brigades.Count;

		while ( --it >= 0 )
		{
			// Ids that no longer resolve to a brigade are skipped, and their hp does not count
			// toward the divisor.
			var brigade = GetBrigade( brigades [it] );

			if ( brigade == null )
				continue;
			
			summ += brigade.startData * brigade.hp;
			hpSumm += brigade.hp;
		}

		var divisions = corps.divisions;

		int divCount = divisions.Count;
		while ( --divCount >= 0 )
		{
			brigades = divisions[divCount].units;
			it = brigades.Count;

			while ( --it >= 0 )
			{
				var brigade = GetBrigade( brigades [it] );
				
				if ( brigade == null )
					continue;

				summ += brigade.startData * brigade.hp;
				hpSumm += brigade.hp;
			}
		}

		// With no hit points counted the sum stays the default BaseUnitData instead of dividing by
		// zero.
		if ( hpSumm > 0f )
			summ /= hpSumm;

		return summ;
	}

	/// <summary>
	/// Same weighted average over a single division; each id in division.units is expected to
	/// resolve to a brigade.
	/// </summary>
	public BaseUnitData CalcStartData ( DivisionController division )
	{
		BaseUnitData summ;
		summ = new BaseUnitData ();
		
		float hpSumm = 0f;
		
		var brigades = division.units;
		
		var it = brigades.Count;
		while ( --it >= 0 )
		{
			var brigade = GetBrigade( brigades [it] );
			
			summ += brigade.startData * brigade.hp;
			hpSumm += brigade.hp;
		}
		
		if ( hpSumm > 0f )
			summ /= hpSumm;
		
		return summ;
	}

	/// <summary>
	/// Same hp-weighted average as CalcStartData but over currentData, capped through ClampMax
	/// after division.
	/// </summary>
	public BaseUnitData CalcActualData ( CorpsController corps )
	{
		BaseUnitData summ;
		summ = new BaseUnitData ();
		
		float hpSumm = 0f;
		
		var brigades = corps.units;
		var it = brigades.Count;
		
		while ( --it >= 0 )
		{
			var brigade = GetBrigade( brigades [it] );

			if ( brigade == null ) 
			{
				continue;
			}

			summ += brigade.currentData * brigade.hp;
			hpSumm += brigade.hp;
		}
		
		var divisions = corps.divisions;
		int divCount = divisions.Count;
		while ( --divCount >= 0 )
		{
			brigades = divisions[divCount].units;
			it = brigades.Count;
			
			while ( --it >= 0 )
			{
				var brigade = GetBrigade( brigades [it] );
				
				if ( brigade == null ) 
				{
					continue;
				}

				summ += brigade.currentData * brigade.hp;
				hpSumm += brigade.hp;
			}
		}
		
		if ( hpSumm > 0f )
			summ /= hpSumm;

		// Capping happens after averaging, so single brigades above the cap still pull the average
		// up before it is clamped.
		summ.ClampMax ();
		return summ;
	}

	public BaseUnitData CalcActualData ( DivisionController division )
	{
		BaseUnitData summ;
		summ = new BaseUnitData ();
		
		float hpSumm = 0f;
		
		var brigades = division.units;
		
		var it = brigades.Count;
		while ( --it >= 0 )
		{
			var brigade = GetBrigade( brigades [it] );

			summ += brigade.currentData * brigade.hp;
			hpSumm += brigade.hp;
		}
		
		if ( hpSumm > 0f )
			summ /= hpSumm;

		summ.ClampMax ();
		return summ;
	}

	// ------------------ Weapon ------------------ //

	public void AddWeapon ( WeaponTemplate template, int shopCountDelta, int stockCountDelta )
	{
		// Nothing is logged or created when both deltas are zero; otherwise a missing record is
		// created with zero counts first. The stock delta is ignored when stock is infinite.
		if ( shopCountDelta == 0 && stockCountDelta == 0 )
			return;

		int index = GetWeaponIndex ( template, true );
		var rec = data.weapons[index];

		rec.shopCount += shopCountDelta;

		if ( rec.stockCount != PlayerController.InfinityCount )
			rec.stockCount += stockCountDelta;

		// WeaponRec is a struct, so the modified copy has to be written back into the list to take
		// effect.
		data.weapons[index] = rec;
		
		
		Debug.Log ( "<color=white>PlayerController.AddWeapon</color> weapon=<color=yellow>" + template.name + "</color> shopDelta=<color=yellow>" + shopCountDelta + "</color> stockDelta=<color=yellow>" + stockCountDelta + "</color> newShopCount=<color=yellow>" + rec.shopCount + "</color> newStockCount=<color=yellow>" + rec.stockCount + "</color>" );
	}

	public void SetShopCount ( WeaponTemplate template, int count )
	{
		// Creates a zero record when the template is new, even if count is 0.
		int index = GetWeaponIndex ( template, true );
		var rec = data.weapons[index];

		if ( rec.shopCount == count )
			return;

		rec.shopCount = count;
		
		data.weapons[index] = rec;
		
		Debug.Log ( "<color=white>PlayerController.SetShopCount</color> weapon=<color=yellow>" + template.name + "</color> count=<color=yellow>" + count + "</color>" );
	}

	public int GetShopCount ( WeaponTemplate template )
	{
		// Unknown templates report 0 without adding a record.
		int index = GetWeaponIndex ( template, false );

		if ( index < 0 )
			return 0;

		return data.weapons [index].shopCount;
	}

	public void SetStockCount ( WeaponTemplate template, int count )
	{
		int index = GetWeaponIndex ( template, true );
		var rec = data.weapons[index];

		if ( rec.stockCount == count )
			return;

		rec.stockCount = count;
		
		data.weapons[index] = rec;
		
		Debug.Log ( "<color=white>PlayerController.SetStockCount</color> weapon=<color=yellow>" + template.name + "</color> count=<color=yellow>" + count + "</color>" );
	}

	public int GetStockCount ( WeaponTemplate template )
	{
		int index = GetWeaponIndex ( template, false );
		
		if ( index < 0 )
			return 0;
		
		return data.weapons [index].stockCount;
	}

	/// <summary>
	/// Searches from the end and returns the index of the template's record. With create set, a
	/// missing template gets a new zero-count record appended and its index returned; without it,
	/// the result is -1.
	/// </summary>
	private int GetWeaponIndex ( WeaponTemplate weapon, bool create )
	{
		for ( int i = data.weapons.Count - 1; i >= 0; i-- )
		{
			if ( data.weapons [i].template == weapon )
				return i;
		}

		if ( create )
		{
			data.weapons.Add ( new WeaponRec () { template = weapon, shopCount = 0, stockCount = 0 } );
			return data.weapons.Count - 1;
		}

		return -1;
	}

	/// <summary>
	/// Returns a copy; unknown templates yield a record with zero counts that is not added to the
	/// list.
	/// </summary>
	public WeaponRec GetWeapon ( WeaponTemplate weapon )
	{
		for ( int i = data.weapons.Count - 1; i >= 0; i-- )
		{
			var rec = data.weapons [i];
			if ( rec.template == weapon )
				return rec;
		}
		return new WeaponRec () { template = weapon };
	}

	public List<WeaponRec> Weapons 
	{
		get
		{
			return data.weapons;
		}
	}

	/// <summary>
	/// Refuses when count is not positive, the shop lacks stock, or gold can't cover BuyPrice *
	/// count. Because the lookup uses create=true, a record is added for a new template even when
	/// the purchase is refused.
	/// </summary>
	public bool BuyWeapon ( WeaponTemplate template, int count )
	{
		if ( count <= 0 )
			return false;

		int index = GetWeaponIndex ( template, true );
		var rec = data.weapons[index];

		if ( rec.shopCount != PlayerController.InfinityCount && rec.shopCount < count )
			return false;

		int price = rec.BuyPrice * count;
		if ( price > data.gold )
			return false;

		// Goes through the Gold property so OnGoldChanged fires before the counts are moved.
		this.Gold -= price;

		// Infinite sides are left at -1; finite ones move count units from shop to stock.
		if ( rec.shopCount != PlayerController.InfinityCount )
			rec.shopCount -= count;
		if ( rec.stockCount != PlayerController.InfinityCount )
			rec.stockCount += count;
		
		data.weapons[index] = rec;
		
		Debug.Log ( "<color=white>PlayerController.BuyWeapon</color> weapon=<color=yellow>" + template.name + "</color> count=<color=yellow>" + count + "</color> shopCount=<color=yellow>" + rec.shopCount + "</color> stockCount=<color=yellow>" + rec.stockCount + "</color>" );

		GAUtil.SendBuyWeapon( rec, count );

		return true;
	}

	public bool SellWeapon ( WeaponTemplate template, int count )
	{
		if ( count <= 0 )
			return false;

		int index = GetWeaponIndex ( template, true );
		var rec = data.weapons[index];

		// An infinite stock (-1) is below any positive count, so it is never sold here.
		if ( rec.stockCount < count )
			return false;

		int price = rec.SellPrice * count;
		// The sale price uses SellPrice, and the sold units go back into the shop count.
		this.Gold += price;

		rec.stockCount -= count;
		rec.shopCount += count;
		
		data.weapons[index] = rec;
		
		Debug.Log ( "<color=white>PlayerController.SellWeapon</color> weapon=<color=yellow>" + template.name + "</color> count=<color=yellow>" + count + "</color> stockCount=<color=yellow>" + rec.stockCount + "</color>" );

		GAUtil.SendSellWeapon( rec, count );

		return true;
	}

	
	#region ACADEMY

	// ------------------ Academy ------------------ //

	public void CreateAcademyOfficers ( float[] rankProbability, int count )
	{
		// Normalizes the weights by their sum, then draws one rank per officer. With weights [0.5,
		// 0.3, 0.2] and rnd 0.9, index 2 leaves 0.8, which is below 0.9, so rank 2 is created; rnd
		// 0.6 falls to index 1 (0.5 < 0.6); rnd 0.4 matches neither.
		float sum = 0;
		for ( int i = rankProbability.Length - 1; i >= 0; i-- )
			sum += rankProbability [i];

		for ( int i = 0; i < count; i++ )
		{
			float rnd = UnityEngine.Random.value;
			float probSumm = 1;
			bool created = false;
			// Index 0 is never tested; when no higher rank matches, the fallback below creates a
			// Captain. Indices are cast directly to EOfficerRank.
			for ( int p = rankProbability.Length - 1; p >= 1; p-- )
			{
				probSumm -= rankProbability [p] / sum;
				if ( probSumm < rnd )
				{
					CreateAcademyOfficer ( (EOfficerRank) p );
					created = true;
					break;
				}
			}

			if ( !created )
				CreateAcademyOfficer ( EOfficerRank.Captain );
		}
	}

	private void CreateAcademyOfficer ( EOfficerRank rank )
	{
		// Prefers an officer supplied by the campaign; on null it builds one of the requested rank
		// on the player's side.
		GOAP.UnitOfficer officer = CampaignController.instance.CreateAcademyOfficer ( rank );
		if ( officer == null )
		{
			officer = new GOAP.UnitOfficer ( RuntimeVars.playerSide, rank );
			
			float targetExp = Config.gameSettings.officer.GetNextRankExperience ( rank );
			// Moves experience a random 0 to 75 percent of the way toward the next rank, e.g. 200
			// toward 1000 with 0.5 gives 600.
			officer.Experience += (targetExp - officer.Experience) * UnityEngine.Random.Range ( 0f, 0.75f );
		}

		AddAcademyOfficer ( officer );
	}

	// ------------------ Reserve ------------------ //

	public void AddReserveOfficer ( GOAP.UnitOfficer officer )
	{
		// Dead officers are rejected with a warning; live ones are inserted in experience order.
		if ( officer.dead )
		{
			Debug.LogWarning ( "Dead officer" );
			return;
		}

		GOAP.UnitOfficerUtil.AddSortedByExperience ( data.reserveOfficers, officer );

		Debug.Log ( "<color=white>PlayerController.AddReserveOfficer</color> id=<color=yellow>" + officer.id + "</color>" );
	}
	
	
	/// <summary>
	/// Removes the first match scanning from the end and reports whether anything was removed.
	/// </summary>
	public bool RemoveReserveOfficer ( UInt32 id )
	{
		for ( int i = data.reserveOfficers.Count - 1; i >= 0; i-- )
		{
			if ( data.reserveOfficers[i].id == id )
			{
				data.reserveOfficers.RemoveAt ( i );
				
				Debug.Log ( "<color=white>PlayerController.RemoveReserveOfficer</color> id=<color=yellow>" + id + "</color>" );
				
				return true;
			}
		}
		
		return false;
	}

	public List<GOAP.UnitOfficer> ReserveOfficers 
	{
		get
		{
			return data.reserveOfficers;
		}
	}

	public GOAP.UnitOfficer GetReserveOfficer ( UInt32 id )
	{
		for ( int i = data.reserveOfficers.Count - 1; i >= 0; i-- )
		{
			if ( data.reserveOfficers[i].id == id )
				return data.reserveOfficers[i];
		}
		return null;
	}

	// Take best officer from reserve
	public GOAP.UnitOfficer GetOfficer ( EOfficerRank minRank )
	{
		// Picks the most experienced unwounded reserve officer at or above minRank. Otherwise it
		// takes the least experienced academy officer at that rank, and otherwise it makes a new
		// officer. The officer returned stays in its list; callers must remove it themselves.
		GOAP.UnitOfficer officer = null;

		// Try to take from reserve
		int reserveCount = data.reserveOfficers.Count;
		for ( int i = 0; i < reserveCount; i++ )
		{
			var o = data.reserveOfficers[i];
			if ( o.Rank < minRank || o.wounded )
				continue;

			if ( officer == null || o.Experience > officer.Experience ) 
				officer = o;
		}

		if ( officer != null )
			return officer;

		// Try to take from academy
		int academyCount = data.academyOfficers.Count;
		for ( int i = 0; i < academyCount; i++ )
		{
			var o = data.academyOfficers[i];
			if ( o.Rank < minRank )
				continue;
			
			// Uses less-than, so among academy officers the one with the lowest experience wins.
			if ( officer == null || o.Experience < officer.Experience ) 
				officer = o;
		}

		// The new officer is added to neither list.
		if ( officer != null )
			return officer;
		
		// Create a new one
		return new GOAP.UnitOfficer ( RuntimeVars.playerSide, minRank );
	}

	public void AddAcademyOfficer ( GOAP.UnitOfficer officer )
	{
		// Keeps the academy list ordered by experience, the same way as the reserve list.
		GOAP.UnitOfficerUtil.AddSortedByExperience ( data.academyOfficers, officer );

		Debug.Log ( "<color=white>PlayerController.AddAcademyOfficer</color> id=<color=yellow>" + officer.id + "</color>" );
	}
	
	
	public bool RemoveAcademyOfficer ( UInt32 id )
	{
		for ( int i = data.academyOfficers.Count - 1; i >= 0; i-- )
		{
			if ( data.academyOfficers[i].id == id )
			{
				data.academyOfficers.RemoveAt ( i );
				
				Debug.Log ( "<color=white>PlayerController.RemoveAcademyOfficer</color> id=<color=yellow>" + id + "</color>" );
				
				return true;
			}
		}
		
		return false;
	}
	
	public List<GOAP.UnitOfficer> AcademyOfficers 
	{
		get
		{
			return data.academyOfficers;
		}
	}
	
	#endregion Academy

	#region Medal

	// ------------------ Medal ------------------ //

	public List<MedalRec> Medals 
	{
		get
		{
			return data.medals;
		}
	}

	/// <summary>
	/// Compares template references; AddMedal doesn't check for duplicates, so callers use this
	/// first.
	/// </summary>
	public bool HasMedal ( MedalTemplate medal )
	{
		for ( int i = data.medals.Count - 1; i >= 0; i-- )
		{
			var m = data.medals [i];
			if ( m.template == medal )
				return true;
		}
		return false;
	}

	public void AddMedal ( MedalTemplate medal )
	{
		// Reports the Steam achievement only when a SteamDataHelper instance exists and the medal
		// has an achievement id.
		data.medals.Add ( new PlayerController.MedalRec (){ template = medal } );

		Debug.Log ( "<color=white>PlayerController.AddMedal</color> id=<color=yellow>" + medal.assetPath + "</color>" );

		if ( SteamDataHelper.instance != null && !string.IsNullOrEmpty ( medal.steamAchievementID ) )
		{
			SteamDataHelper.instance.SetAchievement ( medal.steamAchievementID );
		}
	}

	#endregion Medal

	/// <summary>
	/// Assigns the whole struct without checking points; the bonus tables expect each skill to stay
	/// within their length.
	/// </summary>
	public CommanderData Commander
	{
		get
		{
			return data.commander; 
		}
		set
		{
			data.commander = value;
		}
	}

	/// <summary>
	/// Plain stored value; nothing here ties it to Commander.TotalPoints.
	/// </summary>
	public int CommanderPoints
	{
		get
		{
			return data.commanderPoints; 
		}
		set
		{
			data.commanderPoints = value;
		}
	}
		
	public string CommanderName
	{
		get
		{
			return data.commanderName; 
		}
		set
		{
			data.commanderName = value;
		}
	}

}
