// Stand-in for the larger system's framework base interfaces; not part of the transformer.
using System;
using System.Collections;

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
    /// <summary>
    /// A persisted object of the engineering system, as the host hands it to a transformer.
    /// </summary>
    public interface IHmiPersistObject
    {
        /// <summary>Gets or sets the id.</summary>
        Guid Id { get; set; }
        /// <summary>Gets or sets the name.</summary>
        string Name { get; set; }
        /// <summary>Gets or sets whether the object is deleted.</summary>
        bool Deleted { get; set; }
        /// <summary>Gets or sets whether the object is destroyed.</summary>
        bool Destroyed { get; set; }
        /// <summary>Gets or sets whether the object cannot be deleted.</summary>
        bool Undeletable { get; set; }
        /// <summary>Gets or sets whether the object is constant.</summary>
        bool Constant { get; set; }
        /// <summary>Gets or sets whether the object is internal.</summary>
        bool Internal { get; set; }
        /// <summary>Gets or sets whether the object was created in this session.</summary>
        bool Created { get; set; }
        /// <summary>Gets or sets the creation time.</summary>
        DateTime CreateTime { get; set; }
        /// <summary>Gets or sets whether the object was modified in this session.</summary>
        bool Modified { get; set; }
        /// <summary>Gets or sets the time of the last change.</summary>
        DateTime LastModified { get; set; }
        /// <summary>Gets or sets whether the object is locked.</summary>
        bool Locked { get; set; }
        /// <summary>Gets or sets the container.</summary>
        HmiObjectHandle Container { get; set; }
        /// <summary>Gets or sets the parent.</summary>
        HmiObjectHandle Parent { get; set; }
        /// <summary>Gets or sets the device number.</summary>
        int DeviceNumber { get; set; }
        /// <summary>Gets or sets whether the object is a prototype.</summary>
        bool Prototype { get; set; }
        /// <summary>Gets the object's type.</summary>
        Type HmiType { get; }
        /// <summary>Gets or sets the forward references.</summary>
        IList ForwardReferences { get; set; }
        /// <summary>Gets or sets the back references.</summary>
        IList BackReferences { get; set; }
        /// <summary>Gets or sets a further property by name.</summary>
        object this[string propertyName] { get; set; }
    }

    /// <summary>
    /// Marks an object that is cached and resolved only when needed.
    /// </summary>
    public interface ICachedObject
    {
    }

    /// <summary>
    /// The project context, which serves the project's services.
    /// </summary>
    public interface IContext
    {
        /// <summary>Gets the service of the given type, or null.</summary>
        object GetService(Type serviceType);
    }

    /// <summary>
    /// Holds the project's managers by key.
    /// </summary>
    public interface IManagerHost
    {
        /// <summary>Gets the manager of the given key, or null.</summary>
        object this[string key] { get; }
    }

    /// <summary>
    /// Numbers types independently of their version.
    /// </summary>
    public interface IHmiTypeInfoBase
    {
        /// <summary>Gets the number of the type of the given full name.</summary>
        int GetHashCodeForType(string fullName);
        /// <summary>Gets the loaded type of a number, or null.</summary>
        Type GetTypeFromHashCode(int hashCode);
        /// <summary>Gets the full type name of a number, or null.</summary>
        string GetTypeNameFromHashCode(int hashCode);
    }

    /// <summary>
    /// A table of named properties.
    /// </summary>
    public interface IPropertyTable
    {
        /// <summary>Gets the names.</summary>
        ICollection Names { get; }
        /// <summary>Gets the values.</summary>
        ICollection Values { get; }
        /// <summary>Gets or sets a property.</summary>
        object this[string name] { get; set; }
        /// <summary>Gets whether the table holds the property.</summary>
        bool Contains(object key);
    }

    /// <summary>
    /// What a transformer needs of an object's references to store them.
    /// </summary>
    public interface IHmiObjectReferencesDatabaseSupport
    {
        /// <summary>Gets the current references.</summary>
        IList References { get; }
        /// <summary>Gets whether references were added or removed since loading.</summary>
        bool Modified { get; }
        /// <summary>Gets the references added since loading.</summary>
        IList InsertedReferences { get; }
        /// <summary>Gets the references removed since loading.</summary>
        IList DeletedReferences { get; }
    }
}
