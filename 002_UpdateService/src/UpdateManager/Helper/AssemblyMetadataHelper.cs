/*
 * Reads a .NET assembly's GuidAttribute value straight from its PE metadata without loading it.
 * GetAssemblyGuidFromDll walks the assembly-level attributes, TryGetGuidFromAttribute keeps those
 * whose constructor type name from GetAttributeTypeFullName matches and decodes the blob, and an
 * empty string means no GUID.
 */
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;

namespace UpdateService.UpdateManager.Helper;

public static class AssemblyMetadataHelper
{
    public static string GetAssemblyGuidFromDll(string dllPath)
    {
        using var fs = File.OpenRead(dllPath);
        using var peReader = new PEReader(fs);

        // A file without CLI metadata yields an empty string rather than an exception.
        if (!peReader.HasMetadata)
            return string.Empty;

        MetadataReader metadataReader = peReader.GetMetadataReader();
        AssemblyDefinition assemblyDef = metadataReader.GetAssemblyDefinition();

        // The first attribute that decodes to a non-empty GUID wins, and any later ones are
        // ignored.
        foreach (CustomAttributeHandle attrHandle in assemblyDef.GetCustomAttributes())
        {
            var attr = TryGetGuidFromAttribute(metadataReader, attrHandle);
            if (!string.IsNullOrEmpty(attr))
                return attr;
        }

        return string.Empty;
    }

    public static string TryGetGuidFromAttribute(MetadataReader reader, CustomAttributeHandle attrHandle)
    {
        CustomAttribute attr = reader.GetCustomAttribute(attrHandle);

        var ctorHandle = attr.Constructor;
        var attrTypeFullName = GetAttributeTypeFullName(reader, ctorHandle);

        if (attrTypeFullName != "System.Runtime.InteropServices.GuidAttribute")
            return string.Empty;

        var blob = reader.GetBlobReader(attr.Value);

        // Custom attribute blobs start with the prolog bytes 0x01 0x00.
        if (blob.ReadByte() != 0x01)
            return string.Empty;

        // This consumes the prolog's second byte, 0x00, as an empty serialized string, so the next
        // compressed integer is the GUID text's length.
        blob.ReadSerializedString();

        var length = blob.ReadCompressedInteger();
        if (length <= 0)
            return string.Empty;

        byte[] bytes = blob.ReadBytes(length);
        return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
    }

    // remark: эта функция возвращает полное имя типа атрибута, если его можно получить
    // если атрибут определён в другом сборке - то MemberReference (не definitive)
    public static string GetAttributeTypeFullName(MetadataReader reader, EntityHandle ctor)
    {
        if (ctor.Kind == HandleKind.MemberReference)
        {
            MemberReference memberRef = reader.GetMemberReference((MemberReferenceHandle)ctor);

            EntityHandle parent = memberRef.Parent;

            if (parent.Kind == HandleKind.TypeReference)
            {
                TypeReference typeRef = reader.GetTypeReference((TypeReferenceHandle)parent);

                string ns = reader.GetString(typeRef.Namespace);
                string name = reader.GetString(typeRef.Name);
                // A type in the global namespace comes out with a leading dot, such as ".Name".
                return ns + "." + name;
            }
        }

        // Constructors given as method definitions, from attribute types defined in the scanned
        // assembly itself, end up here.
        return string.Empty;
    }
}
