using System;
using System.IO;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Contains <see cref="Assembly"/> class extension methods.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Checks if the specified <see cref="Assembly"/> instance is a .NET system libary.
        /// </summary>
        public static bool IsSystem(this Assembly assembly)
        {
            if (assembly.FullName.StartsWith("System"))
                return true;

            if (assembly.FullName.StartsWith("mscorlib"))
                return true;

            return false;
        }

        /// <summary>
        /// Retrieves the timestamp of when the <see cref="Assembly"/> was built.
        /// </summary>
        public static DateTimeOffset RetrieveBuildDate(this Assembly assembly)
        {
            var filePath = assembly.Location;
            // Offset 60 is where the DOS header stores the file position of the PE header; the
            // linker timestamp sits 8 bytes past it, after the 4-byte signature and the machine
            // and section-count fields.
            const int cPeHeaderOffset = 60;
            const int cLinkerTimestampOffset = 8;

            // Only the first 2048 bytes are read, so the PE header and its timestamp must fall
            // within that range.
            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, 2048);
            }

            var offset = BitConverter.ToInt32(buffer, cPeHeaderOffset);
            // The timestamp is read as a signed 32-bit count of seconds since the Unix epoch, in
            // UTC.
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + cLinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The UTC DateTime converts implicitly to a DateTimeOffset with a zero offset.
            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            return linkTimeUtc;
        }

        /// <summary>
        /// Gets the date this <see cref="Assembly"/> was last written to.
        /// </summary>
        public static DateTimeOffset GetLastWriteTime(this Assembly assembly)
        {
            var file = new FileInfo(assembly.Location);

            // The local write time is converted to UTC so that the implicit DateTimeOffset has a
            // zero offset.
            return file.LastWriteTime.ToUniversalTime();
        }
    }
}
