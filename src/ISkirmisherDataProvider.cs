/// <summary>
/// Unit data of a skirmisher brigade.
/// </summary>
public interface ISkirmisherDataProvider : IBrigadeDataProvider
{
}
