namespace Shared.Analytics
{
    /// <summary>
    /// Diagnosis is the zero value, so an unset ReportSource reads as Diagnosis.
    /// </summary>
    public enum ReportSource
    {
        Diagnosis,
        InvalidCertification
    }
}
