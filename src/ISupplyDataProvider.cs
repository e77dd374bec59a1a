/*
 * Unit data that also exposes skills and brigade data, plus current and maximum supply cost.
 */
using Skill;
using UnityEngine;

public interface ISupplyDataProvider : IBrigadeDataProvider, IUnitDataProvider, Skill.ISkillsList {
  float CurrentSupplyCost { get; }
  float MaxSupplyCost { get; }
}
