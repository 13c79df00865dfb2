// Replaces lzip, a native zip plug-in, with the members that the launcher calls: SharpZipLib unpacks,
// File.SetUnixFileMode sets permissions.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public static class lzip
{
    /// <summary>
    /// Extracts the whole archive into outPath, decrypting with the password; progress[0] counts the entries.
    /// Returns that count, or -1 when the archive is missing or damaged, the password is wrong or outPath can't be written.
    /// </summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer, int[] proc, string password)
    {
        try
        {
            new FastZip { Password = password }.ExtractZip(zipArchive, outPath, null);
            using (ZipFile zip = new ZipFile(zipArchive))
            {
                progress[0] = (int)zip.Count;
            }
            return progress[0];
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>
    /// Sets "rwx"-style permissions for user, group and other; 0 on success.
    /// </summary>
    public static int setFilePermissions(string path, string user, string group, string other)
    {
        try
        {
            string triplets = user + group + other;
            UnixFileMode mode = 0;
            for (int i = 0; i < 9; i++)
            {
                if (triplets[i] == "rwx"[i % 3])
                {
                    mode |= (UnixFileMode)(256 >> i);
                }
            }
            File.SetUnixFileMode(path, mode);
            return 0;
        }
        catch (Exception)
        {
            return -1;
        }
    }
}
