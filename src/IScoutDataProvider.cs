/// <summary>
/// Unit data of a scout detached from a brigade.
/// </summary>
public interface IScoutDataProvider : IUnitDataProvider
{
}
