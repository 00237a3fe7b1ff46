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
        notSupported,
        /// <summary>
        /// The pass was handed to the wallet app (Android).
        /// </summary>
        YES,
        /// <summary>
        /// No wallet app took the pass (Android).
        /// </summary>
        ErrorPermissionDenied
    }
}
