/*
 * Encrypts and decrypts byte arrays with the Windows data-protection API under the current user's
 * scope. Protect and Unprotect both call Transform. Transform copies the input and the entropy
 * into unmanaged memory through ToBlob, calls the matching crypt32 function, and copies the
 * returned buffer back into a managed array. It then releases all three native buffers, whether or
 * not the call succeeded. Unprotect must receive the same entropy bytes that Protect used;
 * otherwise the native call fails and a Win32Exception is thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RhinoAiMCP
{
    /// <summary>
    /// Minimal DPAPI wrapper (Current-User scope) used to encrypt the License Key
    /// at rest. Anyone running as the same Windows user can still decrypt the
    /// value; the entropy blob only ties the ciphertext to this application.
    /// </summary>
    internal static class Dpapi
    {
        /// <summary>
        /// When a call would need user interaction, this flag makes it fail instead of showing a
        /// prompt.
        /// </summary>
        private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;

        /// <summary>
        /// Mirrors the native blob layout: a byte count followed by a pointer. The fields must keep
        /// this order for sequential marshalling to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// szDataDescr is embedded with the ciphertext. Transform always passes zero for pvReserved
        /// and pPromptStruct.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptProtectData(
            ref DATA_BLOB pDataIn,
            string szDataDescr,
            ref DATA_BLOB pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref DATA_BLOB pDataOut);

        // The description is never needed back, so IntPtr.Zero is passed.
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptUnprotectData(
            ref DATA_BLOB pDataIn,
            IntPtr ppszDataDescr,
            ref DATA_BLOB pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref DATA_BLOB pDataOut);

        /// <summary>
        /// Releases the output buffer that crypt32 allocates for the caller.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        public static byte[] Protect(byte[] data, byte[] entropy)
        {
            return Transform(data, entropy, protect: true);
        }

        public static byte[] Unprotect(byte[] data, byte[] entropy)
        {
            return Transform(data, entropy, protect: false);
        }

        /// <summary>
        /// Both directions share one path, and only the native function called differs. A null
        /// entropy becomes an empty array, which ToBlob turns into a zero-length blob with a zero
        /// pointer.
        /// </summary>
        private static byte[] Transform(byte[] data, byte[] entropy, bool protect)
        {
            DATA_BLOB inBlob = ToBlob(data);
            DATA_BLOB entropyBlob = ToBlob(entropy ?? new byte[0]);
            DATA_BLOB outBlob = new DATA_BLOB();

            try
            {
                bool ok = protect
                    ? CryptProtectData(
                        ref inBlob,
                        "RhinoAiMCP",
                        ref entropyBlob,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CRYPTPROTECT_UI_FORBIDDEN,
                        ref outBlob)
                    : CryptUnprotectData(
                        ref inBlob,
                        IntPtr.Zero,
                        ref entropyBlob,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CRYPTPROTECT_UI_FORBIDDEN,
                        ref outBlob);

                // GetLastWin32Error returns the native error because both imports set
                // SetLastError. It is read immediately, before another interop call can overwrite
                // it.
                if (!ok)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // The bytes are copied out before the finally block frees the native buffer, so
                // the returned array does not depend on unmanaged memory.
                byte[] result = new byte[outBlob.cbData];
                Marshal.Copy(outBlob.pbData, result, 0, outBlob.cbData);
                return result;
            }
            finally
            {
                // Each buffer is freed only if its pointer is non-zero. Empty inputs leave zero
                // pointers, and outBlob stays zeroed when the native call fails before filling it.
                if (inBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(inBlob.pbData);
                if (entropyBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(entropyBlob.pbData);
                if (outBlob.pbData != IntPtr.Zero)
                    LocalFree(outBlob.pbData);
            }
        }

        /// <summary>
        /// For an empty array this returns a count of 0 with a zero pointer and allocates nothing.
        /// Otherwise the bytes are copied into AllocHGlobal memory, which Transform frees with
        /// FreeHGlobal.
        /// </summary>
        private static DATA_BLOB ToBlob(byte[] bytes)
        {
            DATA_BLOB blob = new DATA_BLOB { cbData = bytes.Length };
            if (bytes.Length == 0)
                return blob;
            blob.pbData = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, blob.pbData, bytes.Length);
            return blob;
        }
    }
}
