/// <summary>
/// Unit data of a brigade: a unit with an officer and skills.
/// </summary>
public interface IBrigadeDataProvider : IUnitDataProvider, Skill.ISkillsList
{
}
