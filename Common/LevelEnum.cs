/*
 * Severity levels ordered Error, Warning, Information; Info and Message share Information's value.
 */
namespace Common
{
    /// <summary>
    /// Levels of errors during the conversion process.
    /// </summary>
    public enum LevelEnum
    {
        Error,
        Warning,
        Information,
        Info = Information,
        Message = Information
    }
}
