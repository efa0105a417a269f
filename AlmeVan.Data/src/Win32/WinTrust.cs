/*
 * Checks Authenticode signatures through WinVerifyTrust and compares publisher names read from
 * signing certificates. IsSignedBySamePublisher first runs the trust check on the target file. It
 * then reads the signer names of the running process and of the target and requires an exact
 * match. IsRunningExeSigned applies the trust and signer-name checks to the process's own file.
 * Verify builds the native structures in unmanaged memory, makes a verify call and then a close
 * call, and frees that memory; SignerName turns any certificate failure into null.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace AlmeVan.Data.Win32
{
    /// <summary>
    /// Checks a file's Authenticode signature with WinVerifyTrust, and which publisher it is signed by.
    /// </summary>
    internal static class WinTrust
    {
        /// <summary>
        /// Action identifier passed to every WinVerifyTrust call. It selects the generic
        /// Authenticode verify policy.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint WTD_UI_NONE = 2;
        /// <summary>
        /// Revocation is not checked.
        /// </summary>
        private const uint WTD_REVOKE_NONE = 0x00000000;
        private const uint WTD_REVOKE_WHOLECHAIN = 0x00000001;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Verifies the signature on <paramref name="path"/>, and that it was signed by the same publisher as this program.
        /// </summary>
        public static bool IsSignedBySamePublisher(string path, out string? reason)
        {
            int trustResult = Verify(path);
            // Any nonzero result stops here, unsigned files included. The value is formatted as
            // eight hex digits, so a result of -1 appears as 0xFFFFFFFF.
            if (trustResult != 0)
            {
                reason = $"WinVerifyTrust failed (0x{trustResult:X8})";
                return false;
            }

            // Environment.ProcessPath can be null. SignerName then returns null and the comparison
            // is refused.
            string? ourPublisher = SignerName(Environment.ProcessPath);
            if (string.IsNullOrEmpty(ourPublisher))
            {
                reason = "the running AlmeVan.exe is not signed, so there is no publisher to compare with";
                return false;
            }

            string? filePublisher = SignerName(path);
            // The comparison is ordinal and case-sensitive. A file signer name that could not be
            // read is null and never equals a non-empty publisher, so the reason then shows empty
            // quotes.
            if (!string.Equals(ourPublisher, filePublisher, StringComparison.Ordinal))
            {
                reason = $"signed by \"{filePublisher}\", expected \"{ourPublisher}\"";
                return false;
            }

            reason = null;
            return true;
        }

        /// <summary>
        /// Whether the running AlmeVan.exe itself has a valid Authenticode signature.
        /// </summary>
        public static bool IsRunningExeSigned()
        {
            string? path = Environment.ProcessPath;
            // Short-circuits: a missing path skips verification, and even a passing trust result
            // also needs a readable signer name.
            return !string.IsNullOrEmpty(path) && Verify(path) == 0 && !string.IsNullOrEmpty(SignerName(path));
        }

        /// <summary>
        /// Returns the raw WinVerifyTrust result, where 0 means the signature verified.
        /// </summary>
        private static int Verify(string path)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
                pcwszFilePath = path,
            };
            // The file info must live in unmanaged memory because WINTRUST_DATA holds only a
            // pointer to it.
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = fileInfoPtr,
                    dwStateAction = WTD_STATEACTION_VERIFY,
                };

                Guid action = WintrustActionGenericVerifyV2;
                int result = WinVerifyTrust(IntPtr.Zero, ref action, ref data);

                // Close the state so no lingering trust-provider data is left behind.
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                // The return value of the close call is ignored. result still holds the outcome of
                // the verify call.
                WinVerifyTrust(IntPtr.Zero, ref action, ref data);

                return result;
            }
            finally
            {
                // DestroyStructure frees the native copy of the path string that StructureToPtr
                // allocated, and only then is the block itself released.
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        /// <summary>
        /// Publisher/Subject name from the file's Authenticode signature certificate, or null if it has no signature.
        /// </summary>
        private static string? SignerName(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // CreateFromSignedFile throws for unsigned or unreadable files. The catch turns that
            // and any other error into null.
            try
            {
                using X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
                using X509Certificate2 cert2 = new X509Certificate2(certificate);
                // Reads the simple name of the subject, not the issuer, because forIssuer is
                // false.
                return cert2.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sequential layout and the Unicode char set match the native structure, so pcwszFilePath
        /// is marshalled as a wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order must match the native structure. cbStruct tells WinVerifyTrust which size of
        /// the structure it received.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            /// <summary>
            /// Filled in by the verify call and read back by the close call, which is why both
            /// calls share the same data instance by ref.
            /// </summary>
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }
    }
}
