// The host's part, played by one short program: it makes the stand-in context and a transformer,
// saves a persist object into a DataSet and loads it back, then packs a property bag into a blob
// and unpacks it.
using System;
using System.Collections;
using System.Data;

using Host;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Siemens.Welrator.Hmi.Utah.Text;

internal static class Program
{
    private static void Main()
    {
        TypeInfoService typeInfo = new TypeInfoService(typeof(PersistObject));
        IContext context = new ProjectContext(typeInfo, new ManagerHost(new LanguageManager(new ProjectLanguage(1))));
        // The using block disposes the transformer after the save, load and blob round trips,
        // which all run inside it.
        using (HmiBasicTransformer transformer = new HmiBasicTransformer())
        {
            transformer.HmiContext = context;
            transformer.AddType(typeof(HmiBasic));
            // The DataSet is built from the transformer's database descriptions after HmiBasic has
            // been added as a type.
            DataSet data = HostDataSets.Create(transformer.DatabaseDescriptions);

            // Container is left at its default handle, and DeviceNumber 3 is a device number
            // rather than HmiObjectConstants.NoDevice.
            PersistObject saved = new PersistObject(typeof(PersistObject))
            {
                Id = Guid.NewGuid(),
                Name = "Screen_1",
                Created = true,
                Modified = true,
                CreateTime = new DateTime(2026, 12, 13, 8, 0, 0, DateTimeKind.Utc),
                LastModified = new DateTime(2026, 12, 13, 9, 30, 0, DateTimeKind.Utc),
                Parent = new HmiObjectHandle(typeof(PersistObject), Guid.NewGuid()),
                DeviceNumber = 3,
            };
            // The list starts from an empty loaded collection, so Add records the reference as
            // inserted and Modified becomes true.
            HmiObjectReferences references = new HmiObjectReferences(new ArrayList());
            references.Add(new HmiObjectReferences.Reference(Guid.NewGuid(), true, new HmiObjectHandle(typeof(TextObject), Guid.NewGuid())));

            // Both meta objects wrap the same DataSet, so the load below can read what this save
            // wrote into it.
            HmiBasic savedMeta = new HmiBasic(context, data);
            transformer.FillMetaObjectFromObject(savedMeta, saved);
            transformer.WriteReferences(savedMeta, references, true);

            // The empty meta object gets only the saved object's id.
            HmiBasic loadedMeta = new HmiBasic(context, data);
            ((IHmiBasic)loadedMeta).ObjId = saved.Id;
            PersistObject loaded = new PersistObject(typeof(PersistObject));
            // The plain properties are read first, then the references.
            transformer.FillObjectFromMetaObject(loaded, loadedMeta);
            transformer.ReadReferences(loadedMeta, loaded, true);

            Console.WriteLine("saved : {0} {1} parent {2} device {3} created {4:u}", saved.Id, saved.Name, saved.Parent.Id, saved.DeviceNumber, saved.CreateTime);
            Console.WriteLine("loaded: {0} {1} parent {2} device {3} created {4:u}", loaded.Id, loaded.Name, loaded.Parent.Id, loaded.DeviceNumber, loaded.CreateTime);
            // Index 0 is the single reference added above, since the list began empty.
            HmiObjectHandle savedTarget = ((HmiObjectReferences.Reference)references.References[0]).Handle;
            HmiObjectHandle loadedTarget = ((HmiObjectReferences.Reference)loaded.ForwardReferences[0]).Handle;
            Console.WriteLine("forward reference saved : {0} {1}", savedTarget.HmiTypeFullName, savedTarget.Id);
            Console.WriteLine("forward reference loaded: {0} {1}", loadedTarget.HmiTypeFullName, loadedTarget.Id);

            // The bag mixes a string, an int, a bool and an object handle.
            Hashtable bag = new Hashtable { { "Text", "Hello" }, { "Width", 640 }, { "Visible", true }, { "Owner", saved.Parent } };
            // The returned byte array's length is printed below.
            byte[] blob = transformer.ScrambleBlob(saved, bag, true);
            Hashtable unpacked = new Hashtable();
            transformer.DeScrambleBlob(unpacked, blob);
            Console.WriteLine("property bag packed into {0} bytes, unpacked:", blob.Length);
            foreach (DictionaryEntry entry in unpacked)
            {
                // HmiObjectHandle does not override ToString, so a handle is printed as its type
                // name and id instead of its struct name.
                object value = entry.Value is HmiObjectHandle handle ? handle.HmiTypeFullName + " " + handle.Id : entry.Value;
                Console.WriteLine("  {0} = {1}", entry.Key, value);
            }
        }
    }
}
