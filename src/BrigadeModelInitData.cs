/*
 * Shared init data for brigade units, adding skills, an officer and a reserved scout id to the
 * unit base data. It can be built from a side and kind, a GOAP.BrigadeModel, another instance, a
 * BrigadeTemplate or a saved stream; subclasses supply the concrete model and clone. AttachScout
 * folds a scout back in by merging its stats weighted by hp. UploadToCamp and FinishDayActions
 * carry hp, officer status and skills back to the player's roster. Its save block comes after the
 * base block and before the subclass's own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public abstract class BrigadeModelInitData : UnitModelInitData, IBrigadeDataProvider, Skill.ISkillsList
{
	private const ushort			VERSION							= 3;
	
	/// <summary>
	/// Skill templates in tier order. UpdateSkills applies only the first min(length, level) of
	/// them.
	/// </summary>
	public Skill.Template[] skills;
	public GOAP.UnitOfficer officer;	// Can be null
	/// <summary>
	/// Id reserved for a detachable scout, or uint.MaxValue when none was reserved. The Contains
	/// checks match it only while canCreateScout is true.
	/// </summary>
	public uint scoutId;
	
	public		abstract	BrigadeModelInitData	CloneBrigade();
	
	protected BrigadeModelInitData(ESide side, EUnitKind kind) : base(side, kind)
	{
		skills = new Skill.Template[0];
        
        EOfficerRank minRank = Config.gameSettings.officer.minRank.GetRank(kind);
		// Player-side brigades other than supply take their officer from PlayerController at the
		// kind's minimum rank. Every other brigade gets a new officer of that rank.
		if(side == RuntimeVars.playerSide && kind != EUnitKind.Supply)
        {
            officer = PlayerController.instance.GetOfficer(minRank);
        }
        else
            officer = new GOAP.UnitOfficer(side, minRank);

		// The brigade is named after its officer, so the officer must be assigned before this
		// line.
		name = officer.LastName;
		
		scoutId = canCreateScout ? IDManager.instance.ReserveID() : uint.MaxValue;

		level = UnitUtil.CalcBrigadeLevel(this);
	}
	
	protected BrigadeModelInitData(GOAP.BrigadeModel model) : base(model)
	{
		// Copies the model's skills into a new array, but the templates themselves are shared. The
		// officer reference is taken as is.
		int l				= model.skills.Length;
		skills				= new Skill.Template[l];
		for(int i = 0; i < l; i++)
			skills[i]		= model.skills[i];
			
		officer				= model.officer;
		scoutId				= model.scoutId;
	}
	
	protected BrigadeModelInitData(BrigadeModelInitData cloneObject) : base(cloneObject)
	{
		int l				= cloneObject.skills.Length;
		skills				= new Skill.Template[l];
		for(int i = 0; i < l; i++)
			skills[i]		= cloneObject.skills[i];
		
		// Unlike the model constructor, the clone gets its own UnitOfficer instance built from the
		// source's. A null officer stays null.
		officer				= cloneObject.officer != null ? new GOAP.UnitOfficer(cloneObject.officer) : null;
		scoutId				= cloneObject.scoutId;
	}
	
	protected BrigadeModelInitData(BrigadeTemplate template) : base(template)
	{
		if(template.CanCreateScout)
			scoutId				= IDManager.instance.ReserveID(strID + "Scout");
		else
			scoutId				= uint.MaxValue;
		
		// Only a template with a historical officer gets an officer here. If usePlayerName is set,
		// the brigade is also renamed after that officer and the name is marked automatic.
		if(template.historicalOfficer != null)
		{
			officer				= new GOAP.UnitOfficer(template.historicalOfficer);
			
			if(template.historicalOfficer.usePlayerName)
			{
				name			= officer.LastName;
				isNameAutomatic	= true;
			}
		}
		
		// Picks one random skill per skill-tree tier, for the tiers up to the brigade level, and
		// applies each one at once. For example, level 3 with a 5-tier tree whose second tier is
		// empty gives 2 skills, so skills can be shorter than level.
		level					= UnitUtil.CalcBrigadeLevel(this);
		int count = Mathf.Min(level, this.entity.skillTree.Length);
		List<Skill.Template> newSkills = new List<Skill.Template>(count);
		for(int i = 0; i < count; i++)
		{
		    Skill.Template[] levelSkills = this.entity.skillTree[i].skills;
		    if(levelSkills.Length > 0)
		    {
		        Skill.Template skill = levelSkills[UnityEngine.Random.Range(0, levelSkills.Length)];
		        newSkills.Add(skill);
		        skill.Apply(this);
		    }
		}
		this.skills = newSkills.ToArray();
	}
    
    protected BrigadeModelInitData(BinaryReader r) : base(r)
	{
		ushort v			= r.ReadUInt16();
		
		switch(v)
		{
			case VERSION:
			LoadCurrent(r);
			break;
			
			default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
		}
	}

    /// <summary>
    /// Reapplies the first min(skills.Length, level) skills after the base update. With 2 skills
    /// and level 4, only 2 are applied.
    /// </summary>
    public override void UpdateSkills(IGeneralDataProvider general = null)
    {
        base.UpdateSkills(general);
        int i = Mathf.Min(skills.Length, level);
        for (int j = 0; j < i; j++)
        {
            skills[j].Apply(this);
        }
    }
    
    public override bool Contains(string strID)
	{
		if(base.Contains(strID))
			return true;
		
		if(canCreateScout && strID == this.strID + "Scout")
			return true;
		
		return false;
	}
	
	public override bool Contains(uint brigadeID)
	{
		if(base.Contains(brigadeID))
			return true;
		
		if(canCreateScout && scoutId == brigadeID)
			return true;
		
		return false;
	}
	
	public override void AddContainsId(List<uint> ids)
	{
		base.AddContainsId(ids);
		
		if(canCreateScout)
			ids.Add(scoutId);
	}
	
	/// <summary>
	/// Merges a scout back in. Condition, morale and ammunition cost become hp-weighted averages:
	/// 300 hp at condition 0.8 plus a 100 hp scout at 0.4 gives (240 + 40) / 400 = 0.7. The
	/// averages use the old hp, so hp is updated only after them.
	/// </summary>
	public	void		AttachScout(ScoutModelInitData scout)
	{
		float		newHP		= hp + scout.hp;
		condition				= (condition * hp + scout.condition * scout.hp) / newHP;
		morale					= (morale * hp + scout.morale * scout.hp) / newHP;
		
		currentData.Sum(hp, scout.currentData, scout.hp);
		
		// Visible dots follow the viewDependency curve at the new hp. They are only ever added
		// here, never removed, and maxDots is raised to match.
		float aliveCount		= this.entity.viewDependency.Evaluate(newHP);
		int aliveAdd			= UnityEngine.Mathf.RoundToInt(aliveCount) - aliveDots;
		if(aliveAdd > 0)
		{
			aliveDots			+= aliveAdd;
			if(aliveDots > maxDots)
				maxDots = aliveDots;
		}
		
		ammunitionCurrentCost	= (ammunitionCurrentCost * hp + scout.ammunitionCurrentCost * scout.hp) / newHP;
		
		hp						= newHP;
		maxHP					+= scout.maxHP;
		
		// After reattaching, the brigade can detach a scout again, and the scout id counts in
		// Contains once more.
		canCreateScout			= true;
		
		totalInflictedDamage	+= scout.totalInflictedDamage;
	}
	
	/// <summary>
	/// For a player-side brigade, copies hp, recomputed dots and current data onto the matching
	/// roster entry, settles the officer, and recomputes level and skills; if no entry is found,
	/// nothing happens. For other sides, the brigade is removed from PlayerController by id.
	/// </summary>
	public	virtual	void	UploadToCamp()
	{
		if(side == RuntimeVars.playerSide)
		{
			BrigadeModelInitData data = PlayerController.instance.GetBrigade(id);
			if(data == null)
				return;
			
			data.hp					= hp;
			data.maxDots = data.aliveDots = Mathf.RoundToInt(data.entity.viewDependency.Evaluate(data.hp));
			data.currentData		= currentData;
			// A dead officer is dropped. A wounded one is dropped and sent to the player's
			// reserve. A healthy one replaces the roster entry's officer.
			if(this.officer != null)
			{
				if(this.officer.dead)
					data.officer	= null;
				else if(this.officer.wounded)
				{
					data.officer	= null;
					PlayerController.instance.AddReserveOfficer(this.officer);
				}
				else
					data.officer	= this.officer;
			}
			else
				data.officer		= null;
			
			data.level				= UnitUtil.CalcBrigadeLevel(data);
			data.UpdateSkills(null);
		}
		else
		{
			PlayerController.instance.RemoveBrigade(id);
		}
	}
	
	/// <summary>
	/// At the end of the day, clears a dead or wounded officer and sends wounded player-side
	/// officers to the reserve. Captured brigades keep their officer.
	/// </summary>
	public override void FinishDayActions()
	{
		if(officer != null && !(this as UnitModelInitData).IsCaptured)
		{
			if(officer.dead)
				officer			= null;
			else if(officer.wounded)
			{
				if(side == RuntimeVars.playerSide)
					PlayerController.instance.AddReserveOfficer(officer);
				
				officer			= null;
			}
		}
	}
	
	public override	GOAP.UnitOfficer	Officer			{ get { return officer; } }
	
	public override float Command { get { return UnitUtil.CalcCommand(this); } }
	public override float MaxCommand { get { return UnitUtil.CalcMaxCommand(this); } }
    
	public Skill.Template[] Skills { get { return skills; } }
    
	/// <summary>
	/// After the base block, writes version 3, the skill count, each skill's assetPath, an officer
	/// flag followed by the officer if set, then scoutId. LoadCurrent reads back in this same
	/// order.
	/// </summary>
	public override void		Write(BinaryWriter w)
	{
		base.Write(w);
		w.Write(VERSION);
		
		int l						= skills.Length;
		w.Write(l);
		for(int i = 0; i < l; i++)
			w.Write(skills[i].assetPath);
		
		bool hasOfficer = officer != null;
		w.Write(hasOfficer);
		if (hasOfficer)
			officer.Write(w);

		w.Write(scoutId);
	}
	
	void LoadCurrent(BinaryReader r)
	{
		int l						= r.ReadInt32();
		skills						= new Skill.Template[l];
		for(int i = 0; i < l; i++)
			skills[i]				= Resources.Load<Skill.Template>(r.ReadString());
		
		bool hasOfficer = r.ReadBoolean();
		
		if (hasOfficer)
			officer = new GOAP.UnitOfficer(r);

		scoutId						= r.ReadUInt32();
	}
}
