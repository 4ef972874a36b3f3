namespace SydaRel {
    /* Event handler delegate */
    /// <summary>This delegate is raised when the user manually
    /// changes the value of a flag by clicking on the indicator </summary>
    /// <remarks>ucFlagEventHandler : EventHandler</remarks>
    public delegate void ucFlagEventHandler(object sender, ucFlagEventArgs e);

    /// <summary>Arguments of ucFlagEventHandler; it carries no data.</summary>
    public class ucFlagEventArgs : System.EventArgs { }
}
