namespace CynoTecRDP
{
    /// <summary>
    /// What the shell asks the plug-in to do with a connection: the verb /create, /edit, /launch or /delete.
    /// </summary>
    public enum actions
    {
        create,
        edit,
        launch,
        delete
    }
}
