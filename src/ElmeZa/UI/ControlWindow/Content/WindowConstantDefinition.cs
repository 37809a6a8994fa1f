namespace WindowConstantDefinition
{
    /// <summary>
    /// A page hosted in a SubWindow; SubWindow calls UpdateUI when the main window reports a
    /// device or property change.
    /// </summary>
    public interface IUsrCtrlProperty
    {
        void UpdateUI();
    }
}
