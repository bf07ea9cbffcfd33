namespace Brirelor.Models
{
    /// <summary>
    /// Default is 0. Under Oidc the account line shows the machine name instead of an email.
    /// </summary>
    public enum LoginMode
    {
        Default,
        Oidc
    }
}
