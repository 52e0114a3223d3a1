namespace Kassa
{
    /// <summary>
    /// Access to the maximum log level; implemented by log (region ILogger in log.cs).
    /// </summary>
    public interface ILogger
    {
        log.level getLevel();
        void setLevel(log.level l);
        void setLevel(string strLevel);
    }
}
