namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// Where BusyIndicatorControl puts its indicator: Inside is centred over the control.
    /// </summary>
    public enum BusyIndicatorPlacement
    {
        Inside
    }
}
