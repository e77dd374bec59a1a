/*
 * Holds one officer's identity, experience, rank, skills and look, and saves and loads them in
 * binary form. Rank is derived from experience through the officer game settings, both in the
 * template constructor and in the Experience setter. The side-and-rank constructor works the other
 * way and takes experience from the rank table. Write and LoadCurrent must keep the same field
 * order. FillSprites builds a portrait list with the side's back flag first, and a static helper
 * inserts officers into a list kept in ascending experience order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GOAP
{
	public class UnitOfficer : IUnitOfficerDataProvider
	{
		/// <summary>
		/// This number is written first in every save, and the reading constructor throws
		/// NotSupportedVersion for any other number.
		/// </summary>
		const ushort VERSION = 2;

		public bool wounded = false;
		public bool dead = false;
		public uint id;
		
		public List<Skill.Template> corpsSkills;
		
		OfficerTemplate template;
		string firstName;
		string lastName;
		float experience = 0;
		EOfficerRank rank = EOfficerRank.Junior;
		OfficerAppearanceSettings.OfficerAppearance appearance;

		List<Sprite> sprites;

		/// <summary>
		/// If the template uses the player's name, the commander name becomes the last name with an
		/// empty first name. Starting experience then depends on difficulty: 45 on Easy or
		/// NoAdaptation, 60 on Normal, 75 on Hard or Ultimate, and any other value throws.
		/// Otherwise, blank template names get random ones. Appearance stays null here, so
		/// FillSprites falls back to the template.
		/// </summary>
		public UnitOfficer(OfficerTemplate officerTemplate)
		{
			this.id = IDManager.instance.ReserveID();
			this.corpsSkills = new List<Skill.Template>(3);
			
			this.template = officerTemplate;
			if (this.template.usePlayerName)
			{
				this.firstName = string.Empty;
				this.lastName = PlayerController.instance.CommanderName;
				switch (RuntimeVars.difficultyLevel)
				{
					case EDifficulty.Easy:
					case EDifficulty.NoAdaptation:
						experience = 45;
						break;
						
					case EDifficulty.Normal:
						experience = 60;
						break;
						
					case EDifficulty.Hard:
					case EDifficulty.Ultimate:
						experience = 75;
						break;
					
					default:
						throw new Exception( "Unknown diffuculty: " + RuntimeVars.difficultyLevel);
				}
			}
			else
			{
				this.firstName = !string.IsNullOrEmpty(template.firstname) ? template.firstname : Config.officersSettings.GetRandomName();
				this.lastName = !string.IsNullOrEmpty(template.lastname) ? template.lastname : Config.officersSettings.GetRandomSurname();
				this.experience = template.experience;
			}
			this.rank = Config.gameSettings.officer.GetRank(experience);
		}

		/// <summary>
		/// Experience is the rankExperience entry at the rank's integer value, and the template
		/// stays null.
		/// </summary>
		public UnitOfficer(ESide side, EOfficerRank rank)
		{
			this.id = IDManager.instance.ReserveID();
			this.corpsSkills = new List<Skill.Template>(3);
			
			this.firstName = Config.officersSettings.GetRandomName();
			this.lastName = Config.officersSettings.GetRandomSurname();
			this.rank = rank;
			this.experience = Config.gameSettings.officer.rankExperience[(int)rank];
			this.appearance = new OfficerAppearanceSettings.OfficerAppearance(side);
		}

		/// <summary>
		/// The copy keeps the same id rather than reserving a new one. The skill list and
		/// appearance are new objects, while the skill templates and the officer template are
		/// shared references.
		/// </summary>
		public UnitOfficer(UnitOfficer cloneObject)
		{
			this.wounded = cloneObject.wounded;
			this.dead = cloneObject.dead;
			this.id = cloneObject.id;
			int corpsSkillsCount = cloneObject.corpsSkills.Count;
			this.corpsSkills = new List<Skill.Template>(corpsSkillsCount);
			for (int i = 0; i < corpsSkillsCount; i++)
			{
				this.corpsSkills.Add(cloneObject.corpsSkills[i]);
			}
			this.template = cloneObject.template;
			this.firstName = cloneObject.firstName;
			this.lastName = cloneObject.lastName;
			this.experience = cloneObject.experience;
			this.rank = cloneObject.rank;
			if (null != cloneObject.appearance)
			{
				this.appearance = new OfficerAppearanceSettings.OfficerAppearance(cloneObject.appearance);
			}
		}
		
		
		#region Write-Load
		public UnitOfficer(System.IO.BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		public void Write(System.IO.BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(wounded);
			w.Write(dead);
			w.Write(id);
			int corpsSlotsCount = corpsSkills.Count;
			w.Write(corpsSlotsCount);
			for (int i = 0; i < corpsSlotsCount; i++)
			{
				w.Write(corpsSkills[i].assetPath);
			}
			// A missing template is saved as an empty string, which LoadCurrent reads back as no
			// template.
			w.Write((this.template != null)? this.template.assetPath : string.Empty);
			w.Write(this.firstName);
			w.Write(this.lastName);
			w.Write(this.experience);
			w.Write((int)this.rank);
			bool hasAppearance = appearance != null;
			w.Write(hasAppearance);
			if (hasAppearance)
			{
				appearance.Write(w);
			}
		}

		void LoadCurrent(System.IO.BinaryReader r)
		{
			this.wounded = r.ReadBoolean();
			this.dead = r.ReadBoolean();
			this.id = r.ReadUInt32();
			int corpsSlotsCount = r.ReadInt32();
			corpsSkills = new List<Skill.Template>(corpsSlotsCount);
			for (int i = 0; i < corpsSlotsCount; i++)
			{
				// Each skill is restored by loading its saved asset path through Resources.Load.
				corpsSkills.Add(Resources.Load<Skill.Template>(r.ReadString()));
			}
			string templatePath = r.ReadString();
			if(!String.IsNullOrEmpty(templatePath))
				this.template = Resources.Load<OfficerTemplate>(templatePath);
			this.firstName = r.ReadString();
			this.lastName = r.ReadString();
			this.experience = r.ReadSingle();
			// The stored rank is used as is, not recomputed from experience.
			this.rank = (EOfficerRank)r.ReadInt32();
			bool hasAppearance = r.ReadBoolean();
			if (hasAppearance)
				appearance = new OfficerAppearanceSettings.OfficerAppearance(r);
		}
		#endregion
		
		public string RankName
		{
			get
			{
				return I2.Loc.StaticKey.OfficerRank(this.rank);
			}
		}

		public EOfficerRank Rank
		{
			get
			{
				return rank;
			}
		}
		
		public float Experience
		{
			get
			{
				return experience;
			}
			set
			{
				// Only the upper bound is capped, so setting 130 stores 100, and the rank is
				// recomputed from the capped value.
				experience = Mathf.Min(value, 100);
				rank = Config.gameSettings.officer.GetRank(experience);
			}
		}

		public float Progress
		{
			get
			{
				return Config.gameSettings.officer.GetProgress(experience);
			}
		}

		public string OfficerName
		{
			get
			{
				// Player-named officers have an empty first name and show only the last name. When
				// both names are present they are joined by one space.
				if(string.IsNullOrEmpty(firstName)){
					return lastName;
				}
				if(string.IsNullOrEmpty(lastName))
				{
					return firstName;
				}
				return firstName + " " + lastName;
			}
		}

		public string FirstName
		{
			get
			{
				return firstName;
			}
		}

		public string LastName
		{
			get
			{
				return lastName;
			}
		}
		
		/// <summary>
		/// The portrait comes from the appearance first, then from the template's single portret
		/// sprite, then from the template's portrait settings. If neither exists, the list holds a
		/// single null entry, and in both of those last cases the list is cleared first. The side's
		/// back flag is always inserted at index 0 afterwards.
		/// </summary>
		public void FillSprites(List<Sprite> sprites, ESide side)
		{
			if (this.appearance != null)
			{
				this.appearance.FillSprites(sprites, side, this.Rank);
			}
			else if(this.template != null)
			{
				if (this.template.portret != null)
				{
					sprites.Clear();
					sprites.Add(this.template.portret);
				}
				else
				{
					this.template.portrait.FillSprites(sprites, side, this.Rank);
				}
			}
			else
			{
				sprites.Clear();
				sprites.Add(null);
			}
			sprites.Insert(0, OfficerTemplate.GetBackFlag(side));
		}
	}

	public static class UnitOfficerUtil
	{
		/// <summary>
		/// List must be sorted by experience.
		/// </summary>
		public static void AddSortedByExperience(this List<UnitOfficer> list, UnitOfficer element)
		{
			// A linear scan finds the first officer with strictly greater experience and inserts
			// before it, so ties go after existing entries. For example, experiences 10, 20, 30
			// plus a new 20 inserts at index 2. If no officer has more, or the list is empty, the
			// element is appended.
			float experience = element.Experience;
			int index = list.Count;
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				if (list[i].Experience > experience)
				{
					index = i;
					break;
				}
			}
			list.Insert(index, element);
		}
	}
}
