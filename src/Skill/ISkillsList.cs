/*
 * Exposes an array of skill templates.
 */
namespace Skill
{
    public interface ISkillsList
    {
        Template[] Skills { get; }
    }
}
