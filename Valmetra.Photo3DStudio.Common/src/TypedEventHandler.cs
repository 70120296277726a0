namespace Valmetra.Photo3DStudio.Common
{
    /// <summary>
    /// Event handler that receives its typed sender only.
    /// </summary>
    public delegate void TypedEventHandler<in TSender>(TSender sender);

    /// <summary>
    /// Event handler that receives its typed sender and a typed argument.
    /// </summary>
    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

    /// <summary>
    /// Event handler that receives only a typed argument.
    /// </summary>
    public delegate void SenderlessEventHandler<in T>(T args);
}
