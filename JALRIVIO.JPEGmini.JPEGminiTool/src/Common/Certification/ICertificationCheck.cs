namespace JALRIVIO.JPEGmini.Common.Certification
{
    /// <summary>
    /// One condition the tool's environment must meet before any action runs.
    /// </summary>
    public interface ICertificationCheck
    {
        bool Validate();
    }
}
