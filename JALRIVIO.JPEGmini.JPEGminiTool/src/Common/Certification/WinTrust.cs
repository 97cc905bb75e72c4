/*
 * Asks WinVerifyTrust whether a file carries a valid embedded Authenticode signature.
 * VerifyEmbeddedSignature copies a FileInfo record holding the path into an unmanaged block,
 * points a new TrustData at that block and passes it with the action GUID. Only a zero return
 * counts as trusted. The block and the path string marshalled into it are released in the finally
 * block, whether the call returns or throws.
 */
using System;
using System.Runtime.InteropServices;

namespace JALRIVIO.JPEGmini.Common.Certification
{
    /// <summary>
    /// Authenticode check of a file's embedded signature through wintrust.dll's WinVerifyTrust,
    /// with the generic verify action, no UI and no whole-chain revocation check.
    /// </summary>
    public static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint UiNone = 2;
        private const uint RevokeNone = 0;
        private const uint ChoiceFile = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class FileInfo
        {
            /// <summary>
            /// The size comes from the marshalled layout, because the native side reads this field
            /// to learn the record's size.
            /// </summary>
            public uint StructSize = (uint)Marshal.SizeOf(typeof(FileInfo));
            public string FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class TrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(TrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SipClientData = IntPtr.Zero;
            public uint UiChoice = UiNone;
            public uint RevocationChecks = RevokeNone;
            public uint UnionChoice = ChoiceFile;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData = IntPtr.Zero;
            public string UrlReference;
            public uint ProviderFlags;
            public uint UiContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr window, [MarshalAs(UnmanagedType.LPStruct)] Guid action, TrustData data);

        public static bool VerifyEmbeddedSignature(string file)
        {
            var fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileInfo)));
            try
            {
                // The block is new, so there is no old content to free first. StructureToPtr also
                // allocates an unmanaged copy of FilePath.
                Marshal.StructureToPtr(new FileInfo { FilePath = file }, fileInfo, false);
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, new TrustData { FileInfo = fileInfo }) == 0;
            }
            finally
            {
                // This frees that string copy. It has to run before FreeHGlobal releases the block
                // that holds the pointer to it.
                Marshal.DestroyStructure(fileInfo, typeof(FileInfo));
                Marshal.FreeHGlobal(fileInfo);
            }
        }
    }
}
