// Stand-in for the larger system's reference list of a persist object; not part of the transformer.
using System;
using System.Collections;

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
    /// <summary>
    /// The references of an object; it records which were added and removed since they were loaded.
    /// </summary>
    public class HmiObjectReferences : IHmiObjectReferencesDatabaseSupport
    {
        private readonly ArrayList references;
        private readonly ArrayList inserted = new ArrayList();
        private readonly ArrayList deleted = new ArrayList();

        /// <summary>
        /// One reference to another object.
        /// </summary>
        public class Reference
        {
            private readonly Guid id;
            private readonly HmiObjectHandle handle;

            /// <summary>
            /// Initializes a reference with its own id to the object of the handle.
            /// </summary>
            /// <param name="id">The reference's own id.</param>
            /// <param name="isNew">Whether the reference is new; the stand-in does not keep it.</param>
            /// <param name="handle">The referenced object.</param>
            public Reference(Guid id, bool isNew, HmiObjectHandle handle)
            {
                this.id = id;
                this.handle = handle;
            }

            /// <summary>Gets the reference's own id.</summary>
            public Guid Id
            {
                get { return this.id; }
            }

            /// <summary>Gets the referenced object.</summary>
            public HmiObjectHandle Handle
            {
                get { return this.handle; }
            }
        }

        /// <summary>
        /// Initializes the references as they were loaded.
        /// </summary>
        public HmiObjectReferences(ICollection loaded)
        {
            this.references = new ArrayList(loaded);
        }

        /// <summary>
        /// Adds a reference.
        /// </summary>
        public void Add(Reference reference)
        {
            this.references.Add(reference);
            this.inserted.Add(reference);
        }

        /// <summary>
        /// Removes a reference.
        /// </summary>
        public void Remove(Reference reference)
        {
            this.references.Remove(reference);
            if (this.inserted.Contains(reference))
            {
                this.inserted.Remove(reference);
            }
            else
            {
                this.deleted.Add(reference);
            }
        }

        /// <inheritdoc/>
        public IList References
        {
            get { return this.references; }
        }

        /// <inheritdoc/>
        public bool Modified
        {
            get { return this.inserted.Count > 0 || this.deleted.Count > 0; }
        }

        /// <inheritdoc/>
        public IList InsertedReferences
        {
            get { return this.inserted; }
        }

        /// <inheritdoc/>
        public IList DeletedReferences
        {
            get { return this.deleted; }
        }
    }
}
