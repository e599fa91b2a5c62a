/*
 * Declares an internal enum sorting project files into five kinds.
 */
using System.Security.Cryptography;

namespace UnityEditor.iOS.Xcode2.PBX
{
internal enum PBXFileType
{
    NotBuildable,
    Framework,
    Source,
    Resource,
    CopyFile
}
}
