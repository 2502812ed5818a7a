// Stand-in for the larger system's base constants, session ids and type names; not part of the transformer.
namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
    /// <summary>
    /// The session an object row belongs to.
    /// </summary>
    public enum Session : short
    {
        /// <summary>
        /// No session: the persisted state.
        /// </summary>
        Empty = -1
    }

    /// <summary>
    /// Constants of persist objects.
    /// </summary>
    public static class HmiObjectConstants
    {
        /// <summary>
        /// The device number of an object that belongs to no device.
        /// </summary>
        public const int NoDevice = byte.MaxValue;
    }

    /// <summary>
    /// Names of well-known types and managers.
    /// </summary>
    public static class TypeResolver
    {
        /// <summary>
        /// Full name of the text object type.
        /// </summary>
        public static readonly string TextObject = typeof(Host.TextObject).FullName;

        /// <summary>
        /// Key of the language manager in the manager host.
        /// </summary>
        public const string TextLanguage = "TextLanguage";
    }
}
