namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Unknown means the user can still be asked; Denied and Restricted mean asking again shows
    /// no prompt.
    /// </summary>
    public enum NMPermissionStatus
    {
        Unknown,
        Granted,
        Denied,
        Restricted,
        NotApplicable,
    }
}
