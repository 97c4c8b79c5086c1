namespace OBDAFEN.PubVarFuncs
{
    /// <summary>
    /// Values are implicitly 0, 1, 2 and the default is Left, so member order matters.
    /// </summary>
    public enum TextAlign { Left, Center, Right }
}
