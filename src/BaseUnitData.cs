/*
 * Holds five unit stats as floats, with versioned binary save and load, weighted blending,
 * element-wise arithmetic and capping at 100. Write and the reading constructor must keep the same
 * field order. Sum, Clear and ClampMax change the struct in place. The operators return new values
 * and leave their operands as they were.
 */
using System.IO;
using Save;

[System.Serializable]
public struct BaseUnitData {
	/// <summary>
	/// Write puts this value first. The reading constructor accepts only this exact value and
	/// throws NotSupportedVersion for any other. Changing the field layout therefore needs a new
	/// value here and matching edits in both methods.
	/// </summary>
	const ushort VERSION=3;

	public float stamina;
	public float efficiency;
	public float melee;
	public float firearms;
	public float morale;

	public BaseUnitData(UnitTemplate template) {
		stamina = template.Stamina;
		efficiency = template.Efficiency;
		melee = template.Melee;
		firearms = template.Firearms;
		morale = template.Morale;
	}

	/// <summary>
	/// Reads in the order Write emits them: the version, then stamina, efficiency, melee, firearms
	/// and morale as four-byte floats.
	/// </summary>
	public BaseUnitData(BinaryReader r){
		var version=r.ReadUInt16();
		switch(version){
		case VERSION:
			stamina=r.ReadSingle();
			efficiency=r.ReadSingle();
			melee=r.ReadSingle();
			firearms=r.ReadSingle();
			morale=r.ReadSingle();
			break;
		default:
			throw new NotSupportedVersion("Not supported "+typeof(BaseUnitData)+" version "+version);
		}
	}

	public void Write(BinaryWriter w){
		w.Write(VERSION);
		w.Write(stamina);
		w.Write(efficiency);
		w.Write(melee);
		w.Write(firearms);
		w.Write(morale);
	}

	/// <summary>
	/// Replaces each stat with the priority-weighted mean of this and sumData. Example: stamina 40
	/// at priority 1 with 80 at priority 3 gives (40+240)/4 = 70. If both priorities are zero,
	/// every stat becomes NaN.
	/// </summary>
	public void Sum( float myPriority, BaseUnitData sumData, float sumPriority ) {
		var sumWeight=myPriority+sumPriority;
		stamina = (stamina*myPriority+sumData.stamina*sumPriority)/sumWeight;
		efficiency = (efficiency*myPriority+sumData.efficiency*sumPriority)/sumWeight;
		melee = (melee*myPriority+sumData.melee*sumPriority)/sumWeight;
		firearms = (firearms*myPriority+sumData.firearms*sumPriority)/sumWeight;
		morale = (morale*myPriority+sumData.morale*sumPriority)/sumWeight;
	}

	public void Clear() {
		stamina=0.0f;
		efficiency=0.0f;
		melee=0.0f;
		firearms=0.0f;
		morale=0.0f;
	}

	/// <summary>
	/// Caps each stat at 100 in place and leaves values below 0 as they are. The *Clamped
	/// properties below apply the same cap without changing the fields.
	/// </summary>
	public void ClampMax() {
		if ( stamina > 100 ) {
			stamina = 100;
		}
		if ( efficiency > 100 ) {
			efficiency = 100;
		}
		if ( melee > 100 ) {
			melee = 100;
		}
		if ( firearms > 100 ) {
			firearms = 100;
		}
		if ( morale > 100 ) {
			morale = 100;
		}
	}
	public override string ToString () {
		var sb=StringUtil.SharedStringBuilder;
		sb.Append("Stamina: ");
		sb.Append(stamina);
		sb.Append("\nEfficiency: ");
		sb.Append(efficiency);
		sb.Append("\nMelee: ");
		sb.Append(melee);
		sb.Append("\nFirearms: ");
		sb.Append(firearms);
		sb.Append("\nMorale: ");
		sb.Append(morale);
		return new string(sb.ToString().ToCharArray());
	}
	
	public static BaseUnitData operator +(BaseUnitData l, BaseUnitData r) { // add the capacities
		return new BaseUnitData
		{
			stamina = l.stamina + r.stamina,
			efficiency = l.efficiency + r.efficiency,
			melee = l.melee + r.melee,
			firearms = l.firearms + r.firearms,
			morale = l.morale + r.morale
		};
	}
	
	/// <summary>
	/// Adds only the bonusData stats of the skill data.
	/// </summary>
	public static BaseUnitData operator +(BaseUnitData l, SkillData r) { // add the capacities
		return new BaseUnitData
		{
			stamina = l.stamina + r.bonusData.stamina,
			efficiency = l.efficiency + r.bonusData.efficiency,
			melee = l.melee + r.bonusData.melee,
			firearms = l.firearms + r.bonusData.firearms,
			morale = l.morale + r.bonusData.morale
		};
	}

	public static BaseUnitData operator -(BaseUnitData l, BaseUnitData r) {
		return new BaseUnitData
		{
			stamina = l.stamina - r.stamina,
			efficiency = l.efficiency - r.efficiency,
			melee = l.melee - r.melee,
			firearms = l.firearms - r.firearms,
			morale = l.morale - r.morale
		};
	}

	public static BaseUnitData operator /(BaseUnitData l, float r) {
		return new BaseUnitData
		{
			stamina = l.stamina / r,
			efficiency = l.efficiency / r,
			melee = l.melee / r,
			firearms = l.firearms / r,
			morale = l.morale / r
		};
	}
	
	public static BaseUnitData operator *(BaseUnitData l, float r) {
		return new BaseUnitData
		{
			stamina = l.stamina * r,
			efficiency = l.efficiency * r,
			melee = l.melee * r,
			firearms = l.firearms * r,
			morale = l.morale * r
		};
	}

	#region properties

	public float StaminaClamped {
		get {
			return stamina <= 100 ? stamina : 100;
		}
	}

	public float EfficiencyClamped {
		get {
			return efficiency <= 100 ? efficiency : 100;
		}
	}

	public float MeleeClamped {
		get {
			return melee <= 100 ? melee : 100;
		}
	}

	public float FirearmsClamped {
		get {
			return firearms <= 100 ? firearms : 100;
		}
	}

	public float MoraleClamped {
		get {
			return morale <= 100 ? morale : 100;
		}
	}

	#endregion
}
