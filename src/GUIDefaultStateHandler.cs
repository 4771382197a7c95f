using UnityEngine;



/// <summary>
/// GUI default state handler.
/// </summary>
public class GUIDefaultStateHandler : GUIStateHandler
{
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>
    /// The name.
    /// </returns>
    public override string getName()
    {
        // Fixed name this handler reports through getName.
        return "Default";
}
}
