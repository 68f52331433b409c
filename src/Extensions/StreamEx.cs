/*
 * Opens file streams with an 8 KB buffer, reads whole files into memory and transforms a byte
 * array with a salt-driven key stream. ReadAllBytes builds on OpenReadStream. LoadAssemblyImage
 * asks GetSalt for a 256-byte permutation shuffled by Constants.Salt, then XORs each data byte
 * with a byte drawn from that evolving permutation.
 */
using BelreRen.Classes;
using System.IO;
using libmpv.Extensions;

namespace BelreRen.Extensions
{
    public static class StreamEx
    {
        public static FileStream OpenReadStream(this string filePath)
        {
            // Shared read access lets other readers keep the file open at the same time; 1 << 13
            // is an 8192-byte buffer.
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 13, FileOptions.None);
        }

        public static FileStream CreateWriteStream(this string filePath)
        {
            return new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, 1 << 13, FileOptions.None);
        }

        public static FileStream OpenAppendStream(this string filePath)
        {
            return new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read, 1 << 13, FileOptions.None);
        }

        /// <summary>
        /// Returns null for an empty name, for a file of three bytes or fewer, or when opening or
        /// reading fails; the stream is closed in every case.
        /// </summary>
        public static byte[] ReadAllBytes(this string fileName)
        {
            if (fileName.IsEmpty())
                return null;

            byte[] buff = null;
            FileStream fs = null;
            try
            {
                fs = fileName.OpenReadStream();
                var checkLen = fs.Length;
                if (checkLen > 3)
                {
                    buff = new byte[checkLen];
                    var offset = 0;
                    do
                    {
                        var read = fs.Read(buff, offset, (int)checkLen);
                        if (read == 0)
                            break;
                        offset += read;
                        checkLen -= read;
                    } while (checkLen > 0);

                    // If reading stopped early, only the bytes actually read are kept; a 10-byte
                    // length that yields only 6 bytes returns a 6-byte array.
                    if (offset != buff.Length)
                    {
                        var target = new byte[offset];
                        System.Buffer.BlockCopy(buff, 0, target, 0, offset);
                        buff = target;
                    }
                }
            }
            catch { buff = null; }
            finally
            {
                fs?.Close();
            }

            return buff;
        }

        /// <summary>
        /// The output is the same length as the input. GetSalt builds a fresh permutation on every
        /// call, so the result depends only on the data and the salt, and running the output
        /// through again restores the input because XOR undoes itself.
        /// </summary>
        public static byte[] LoadAssemblyImage(this byte[] data)
        {
            var output = new byte[data.Length];
            byte[] s = GetSalt(Constants.Salt, 256);
            var i = s.Length;
            var a = 0;
            var j = 0;
            for (var u = 0; u < data.Length; u++)
            {
                a = (a + 1) % i;
                j = (j + s[a]) % i;

                var temp = s[a];
                s[a] = s[j];
                s[j] = temp;

                var b = data[u];
                var c = s[(s[a] + s[j]) % i];

                output[u] = (byte)(b ^ c);
            }
            return output;
        }

        private static byte[] GetSalt(byte[] salt, int len)
        {
            var ns = new byte[len];
            int i, x;

            for (i = 0; i < len; i++)
                ns[i] = (byte)i;

            var saltLen = salt.Length;

            x = 0;
            for (i = 0; i < len; i++)
            {
                x = (x + ns[i] + salt[i % saltLen]) % len;
                var temp = ns[i];
                ns[i] = ns[x];
                ns[x] = temp;
            }
            return ns;
        }
    }
}
