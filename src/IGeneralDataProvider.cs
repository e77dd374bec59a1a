/// <summary>
/// Unit data of a general; his officer carries the corps skills.
/// </summary>
public interface IGeneralDataProvider : IBrigadeDataProvider
{
}
