namespace Shared.Analytics.Models
{
    /// <summary>
    /// ssss is the zero value, so an unset field of this type reads as ssss.
    /// </summary>
    public enum NoiseCategoryType
    {
        ssss
    }
}
