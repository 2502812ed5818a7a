// Stand-in for the host program's services (context, type info, managers, languages); not part of the transformer.
using System;
using System.Collections;
using System.Linq;
using System.Text;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Text;

namespace Host
{
    /// <summary>
    /// The project context: serves each given service for the types it implements.
    /// </summary>
    public class ProjectContext : IContext
    {
        private readonly object[] services;

        /// <summary>Initializes the context with its services.</summary>
        public ProjectContext(params object[] services)
        {
            this.services = services;
        }

        /// <inheritdoc/>
        public object GetService(Type serviceType)
        {
            return this.services.FirstOrDefault(serviceType.IsInstanceOfType);
        }
    }

    /// <summary>
    /// The project's type info: numbers each type by a stable number of its full name (FNV-1a),
    /// which does not change with the type's version, and knows the types and names it has numbered.
    /// </summary>
    public class TypeInfoService : IHmiTypeInfo
    {
        private readonly Hashtable typesByName = new Hashtable();
        private readonly Hashtable namesByCode = new Hashtable();
        private readonly DatabaseDescription backReferences;

        /// <summary>Initializes the type info with the text object type and the given types registered.</summary>
        public TypeInfoService(params Type[] types)
        {
            this.GetHashCodeForType(typeof(TextObject));
            foreach (Type type in types)
            {
                this.GetHashCodeForType(type);
            }

            this.backReferences = DatabaseAttributesParser.GetParser(typeof(BackReference)).GenerateDatabaseDescriptions()[0];
        }

        /// <inheritdoc/>
        public DatabaseDescription DbDescriptionBR
        {
            get { return this.backReferences; }
        }

        /// <summary>Gets the number of a type and registers the type; 0 for null.</summary>
        public int GetHashCodeForType(Type type)
        {
            if (type != null)
            {
                this.typesByName[type.FullName] = type;
            }

            return this.GetHashCodeForType(type?.FullName);
        }

        /// <summary>Gets the number of a type name and remembers the name; 0 for null.</summary>
        public int GetHashCodeForType(string fullName)
        {
            if (fullName == null)
            {
                return 0;
            }

            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(fullName))
            {
                hash = (hash ^ b) * 16777619;
            }

            int code = hash == 0 ? 1 : (int)hash;
            this.namesByCode[code] = fullName;
            return code;
        }

        /// <inheritdoc/>
        public Type GetTypeFromHashCode(int hashCode)
        {
            string name = this.GetTypeNameFromHashCode(hashCode);
            return name == null ? null : (Type)this.typesByName[name];
        }

        /// <inheritdoc/>
        public string GetTypeNameFromHashCode(int hashCode)
        {
            return (string)this.namesByCode[hashCode];
        }

        /// <summary>Gets a handle from a type number and an id; the empty handle for an unknown number.</summary>
        public HmiObjectHandle GetHmiObjectHandle(int typeCode, Guid id)
        {
            string name = this.GetTypeNameFromHashCode(typeCode);
            return name == null ? HmiObjectHandle.Empty : this.GetHmiObjectHandle(name, id);
        }

        /// <inheritdoc/>
        public HmiObjectHandle GetHmiObjectHandle(string typeFullName, object id)
        {
            if (id == null)
            {
                return HmiObjectHandle.Empty;
            }

            Type type = (Type)this.typesByName[typeFullName];
#pragma warning disable CS0612 // A type that is not loaded is known by its name only.
            return type != null ? new HmiObjectHandle(type, (Guid)id) : new HmiObjectHandle(typeFullName, (Guid)id);
#pragma warning restore CS0612
        }
    }

    /// <summary>
    /// The project's language manager, with a settable editing language.
    /// </summary>
    public class LanguageManager : IProjectLanguageManager
    {
        /// <summary>Initializes the manager with its editing language.</summary>
        public LanguageManager(ProjectLanguage editingLanguage)
        {
            this.EditingLanguage = editingLanguage;
        }

        /// <summary>Gets or sets the editing language.</summary>
        public ProjectLanguage EditingLanguage { get; set; }
    }

    /// <summary>
    /// Holds the project's managers; the language manager under TypeResolver.TextLanguage.
    /// </summary>
    public class ManagerHost : IManagerHost
    {
        private readonly Hashtable managers = new Hashtable();

        /// <summary>Initializes the host with the language manager.</summary>
        public ManagerHost(IProjectLanguageManager languageManager)
        {
            this.managers[TypeResolver.TextLanguage] = languageManager;
        }

        /// <inheritdoc/>
        public object this[string key]
        {
            get { return this.managers[key]; }
        }
    }

    /// <summary>
    /// The type of text objects, which messages refer to.
    /// </summary>
    public class TextObject
    {
    }
}
