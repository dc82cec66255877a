namespace PanaceaLib
{
    /// <summary>
    /// The role of this terminal in a bound pair: the Master connects, the Slave listens.
    /// </summary>
    public enum TerminalRelation
    {
        Master,
        Slave
    }
}
