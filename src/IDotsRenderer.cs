using UnityEngine;

/// <summary>
/// Clear frees the arrays, so Reserve must run again before new dots are added.
/// </summary>
public interface IDotsRenderer
{
    /// <summary>
    /// Real graphics not allocated! 
    /// Reserve array size for dots.
    /// </summary>
    void Reserve(int numVertsToReserv);

    /// <summary>
    /// Update graphics with data.
    /// </summary>
    /// <param name="reset">If reset == true, then delete all data, so you need to care if data reseted or not after call the method</param>
    void Update(bool reset);

    /// <summary>
    /// Delete all data, free mesh and arrays.
    /// </summary>
    void Clear();

    Mesh Mesh { get; }
}
