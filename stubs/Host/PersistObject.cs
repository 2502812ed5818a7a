// Stand-in for the host program's persist objects; not part of the transformer.
using System;
using System.Collections;

using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Host
{
    /// <summary>
    /// A persist object of a given type, with further properties by name.
    /// </summary>
    public class PersistObject : IHmiPersistObject
    {
        private readonly Hashtable properties = new Hashtable();

        /// <summary>Initializes an object of the given type.</summary>
        public PersistObject(Type hmiType)
        {
            this.HmiType = hmiType;
        }

        /// <inheritdoc/>
        public Guid Id { get; set; }
        /// <inheritdoc/>
        public string Name { get; set; }
        /// <inheritdoc/>
        public bool Deleted { get; set; }
        /// <inheritdoc/>
        public bool Destroyed { get; set; }
        /// <inheritdoc/>
        public bool Undeletable { get; set; }
        /// <inheritdoc/>
        public bool Constant { get; set; }
        /// <inheritdoc/>
        public bool Internal { get; set; }
        /// <inheritdoc/>
        public bool Created { get; set; }
        /// <inheritdoc/>
        public DateTime CreateTime { get; set; }
        /// <inheritdoc/>
        public bool Modified { get; set; }
        /// <inheritdoc/>
        public DateTime LastModified { get; set; }
        /// <inheritdoc/>
        public bool Locked { get; set; }
        /// <inheritdoc/>
        public HmiObjectHandle Container { get; set; }
        /// <inheritdoc/>
        public HmiObjectHandle Parent { get; set; }
        /// <inheritdoc/>
        public int DeviceNumber { get; set; }
        /// <inheritdoc/>
        public bool Prototype { get; set; }
        /// <inheritdoc/>
        public Type HmiType { get; }
        /// <inheritdoc/>
        public IList ForwardReferences { get; set; }
        /// <inheritdoc/>
        public IList BackReferences { get; set; }

        /// <inheritdoc/>
        public object this[string propertyName]
        {
            get { return this.properties[propertyName]; }
            set { this.properties[propertyName] = value; }
        }
    }
}
