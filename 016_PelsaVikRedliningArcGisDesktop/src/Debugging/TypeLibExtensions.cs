/*
 * Read helpers for COM type libraries, built on the System.Runtime.InteropServices.ComTypes
 * interfaces. GetTypes is a lazy iterator, so no type library call happens until the result is
 * enumerated. GetInterfaces keeps only TKIND_INTERFACE entries, so dispatch interfaces and
 * coclasses are left out. GetName and GetTypeAttr read one type's name and attribute block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace PelsaVik.Redlining.ArcGisDesktop.Debugging
{
    internal static class TypeLibExtensions
    {
        /// <summary>
        /// https://stackoverflow.com/questions/539578/how-to-list-type-interface-using-typelibconverter
        /// </summary>
        private static IEnumerable<ITypeInfo> GetTypes(this ITypeLib typeLib, Func<TYPEKIND, bool> filter = null)
        {
            var count = typeLib.GetTypeInfoCount();
            // With no filter, every type kind passes.
            filter = filter ?? ((TYPEKIND _) => true);

            for (var i = 0; i < count; i++)
            {
                TYPEKIND typeKind;
                // The kind is read first so that only matching entries pay for the GetTypeInfo
                // call.
                typeLib.GetTypeInfoType(i, out typeKind);
                if (filter(typeKind))
                {
                    ITypeInfo typeInfo;
                    typeLib.GetTypeInfo(i, out typeInfo);
                    yield return typeInfo;
                }
            }
        }

        public static IEnumerable<ITypeInfo> GetInterfaces(this ITypeLib typeLib)
        {
            return typeLib.GetTypes(kind => kind == TYPEKIND.TKIND_INTERFACE);
        }

        public static string GetName(this ITypeInfo typeInfo)
        {
            string strName, strDocString;
            int helpContext;
            string helpFile;
            // A member id of -1 (MEMBERID_NIL) asks for the documentation of the type itself
            // rather than of one of its members.
            typeInfo.GetDocumentation(-1, out strName, out strDocString,
                out helpContext, out helpFile);
            return strName;
        }

        public static TYPEATTR GetTypeAttr(this ITypeInfo typeInfo)
        {
            IntPtr typeAttributes;
            typeInfo.GetTypeAttr(out typeAttributes);
            // PtrToStructure copies the native block into a managed struct, so the result stays
            // valid after the pointer is released on the next line.
            var result = (TYPEATTR)System.Runtime.InteropServices.Marshal.PtrToStructure(typeAttributes, typeof(TYPEATTR));
            typeInfo.ReleaseTypeAttr(typeAttributes);
            return result;
        }
    }

}
