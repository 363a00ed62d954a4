using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Packs files into a zip archive in memory.
/// </summary>
public static class ZipManager
{
    public static byte[] Zip(List<byte[]> files, List<string> names)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            // leaveOpen keeps the stream usable after the archive is disposed, and that disposal
            // must come before ToArray so the archive's directory gets written.
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                for (int i = 0; i < files.Count; i++)
                {
                    using (Stream entry = archive.CreateEntry(names[i]).Open())
                    {
                        entry.Write(files[i], 0, files[i].Length);
                    }
                }
            }
            return stream.ToArray();
        }
    }
}
