namespace RenlaVik.Settings
{
    /// <summary>
    /// Outcome of adding a pass to the wallet.
    /// </summary>
    public enum WalletStatus
    {
        added,
        failed, 
        replaced,
        notSupported
    }
}
