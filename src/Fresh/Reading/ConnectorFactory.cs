namespace Fresh.Reading
{
    /// <summary>
    /// Makes the wrapper for a reader model. The models share one driver and its work modes.
    /// </summary>
    public static class ConnectorFactory
    {
        public static IWrapper Create(ReaderType type) => new ReaderWrapper();
    }
}
