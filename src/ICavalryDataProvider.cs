/// <summary>
/// Unit data of a cavalry brigade.
/// </summary>
public interface ICavalryDataProvider : IBrigadeDataProvider
{
}
