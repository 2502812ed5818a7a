namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// enumeration defining the supported serialize formatters.
    /// </summary>
    //4Siemens customized functionality to introduce the new data formats introduced by the Hmi.Utah .NET class library
    public enum SerializeFormatter
    {
        /// <summary>
        /// indicates that no Formatter should be used at all
        /// </summary>
        NoFormatter,
        /// <summary>
        /// indicates that a UtahBinaryFormatter should be used to serialize.
        /// </summary>
        UtahBinaryFormatter,
        /// <summary>
        /// indicates that a UtahSoapFormatter should be used to serialize.
        /// </summary>
        UtahSoapFormatter
    };
}
