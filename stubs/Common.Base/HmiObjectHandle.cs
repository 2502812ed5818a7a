// Stand-in for the larger system's object handle (framework base types); not part of the transformer.
using System;

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
    /// <summary>
    /// Refers to a persist object by its type and id; an unresolved reference carries a name instead of an id.
    /// </summary>
    public struct HmiObjectHandle
    {
        /// <summary>
        /// The handle with no type and no id.
        /// </summary>
        public static readonly HmiObjectHandle Empty = new HmiObjectHandle();

        private readonly Type hmiType;
        private readonly string hmiTypeFullName;
        private readonly Guid id;
        private readonly string objName;

        /// <summary>
        /// Initializes a handle to the object of the given type and id.
        /// </summary>
        public HmiObjectHandle(Type hmiType, Guid id)
        {
            this.hmiType = hmiType;
            this.hmiTypeFullName = hmiType?.FullName;
            this.id = id;
            this.objName = null;
        }

        /// <summary>
        /// Initializes a handle to an object of a type that is not loaded, known by the type's full name.
        /// </summary>
        [Obsolete]
        public HmiObjectHandle(string typeFullName, Guid id)
        {
            this.hmiType = null;
            this.hmiTypeFullName = typeFullName;
            this.id = id;
            this.objName = null;
        }

        /// <summary>
        /// Initializes an unresolved handle: the object is known by its type and name, not yet by its id.
        /// </summary>
        public HmiObjectHandle(Type hmiType, string objName)
            : this(hmiType, Guid.Empty)
        {
            this.objName = objName;
        }

        /// <summary>
        /// Gets the type, or null for a handle known by its type name only.
        /// </summary>
        public Type HmiType
        {
            get { return this.hmiType; }
        }

        /// <summary>
        /// Gets the full name of the type.
        /// </summary>
        public string HmiTypeFullName
        {
            get { return this.hmiTypeFullName; }
        }

        /// <summary>
        /// Gets the id of the object.
        /// </summary>
        public Guid Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets the name of an unresolved object.
        /// </summary>
        public string ObjName
        {
            get { return this.objName; }
        }

        /// <summary>
        /// Gets whether the handle has no id.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.id == Guid.Empty; }
        }

        /// <summary>
        /// Two handles are equal when type name, id and name are.
        /// </summary>
        public static bool operator ==(HmiObjectHandle left, HmiObjectHandle right)
        {
            return left.id == right.id && left.hmiTypeFullName == right.hmiTypeFullName && left.objName == right.objName;
        }

        /// <summary>
        /// Two handles differ when type name, id or name do.
        /// </summary>
        public static bool operator !=(HmiObjectHandle left, HmiObjectHandle right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is HmiObjectHandle other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }
    }
}
