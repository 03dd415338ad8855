using System;
using System.IO;
using System.Text;

namespace Nortalor.Installer.CustomActions
{
    /// <summary>
    /// Writes Windows shell links (.lnk) in their documented binary format (MS-SHLLINK), so that no
    /// COM shell is needed.
    /// </summary>
    internal static class Shortcut
    {
        private static readonly Guid LinkCLSID = new Guid("00021401-0000-0000-C000-000000000046");
        private const uint HasLinkInfo = 0x2, HasName = 0x4, IsUnicode = 0x80;
        private const uint VolumeIDAndLocalBasePath = 0x1, DriveFixed = 3, FileAttributeArchive = 0x20, ShowNormal = 1;

        /// <summary>
        /// A link at lnkPath to the local file target, described by description.
        /// </summary>
        public static void CreateLink(string target, string description, string lnkPath)
        {
            using (var writer = new BinaryWriter(File.Create(lnkPath)))
            {
                // ShellLinkHeader: no times, size, icon or hot key.
                writer.Write(0x4C);
                writer.Write(LinkCLSID.ToByteArray());
                writer.Write(HasLinkInfo | HasName | IsUnicode);
                writer.Write(FileAttributeArchive);
                writer.Write(new byte[3 * 8 + 4 + 4]);
                writer.Write(ShowNormal);
                writer.Write(new byte[2 + 10]);

                // LinkInfo: a fixed volume with no label, and the local path in ANSI and in Unicode.
                byte[] volumeID = { 0x11, 0, 0, 0, (byte)DriveFixed, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 };
                byte[] ansiPath = Encoding.Default.GetBytes(target + "\0");
                byte[] unicodePath = Encoding.Unicode.GetBytes(target + "\0");
                const int headerSize = 0x24;
                int localBasePath = headerSize + volumeID.Length;
                int commonPathSuffix = localBasePath + ansiPath.Length;
                int localBasePathUnicode = commonPathSuffix + 1;
                int commonPathSuffixUnicode = localBasePathUnicode + unicodePath.Length;
                foreach (int field in new[] { commonPathSuffixUnicode + 2, headerSize, (int)VolumeIDAndLocalBasePath, headerSize, localBasePath, 0, commonPathSuffix, localBasePathUnicode, commonPathSuffixUnicode })
                    writer.Write(field);
                writer.Write(volumeID);
                writer.Write(ansiPath);
                writer.Write((byte)0);
                writer.Write(unicodePath);
                writer.Write((short)0);

                // StringData: the description (NAME_STRING), counted in characters.
                writer.Write((ushort)description.Length);
                writer.Write(Encoding.Unicode.GetBytes(description));

                // TerminalBlock
                writer.Write(0);
            }
        }
    }
}
