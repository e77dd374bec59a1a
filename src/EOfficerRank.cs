/// <summary>
/// Captain to LtGeneral are 0 to 6 and index the officer settings' cost and rankExperience arrays.
/// </summary>
public enum EOfficerRank
{
    Junior = -2,
    None = -1,
    Captain,
    Major,
    LtColonel,
    Colonel,
    BrigadierGeneral,
    MajorGeneral,
    LtGeneral,
}
