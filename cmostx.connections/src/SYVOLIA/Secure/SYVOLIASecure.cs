using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SYVOLIA.Secure
{
    internal partial class SYVOLIASecure : IDisposable
    {
        /// <summary>
        /// Product name strings. They are static fields rather than constants, so their values are
        /// read at run time.
        /// </summary>
        public static string PRODUCT_BUILDER = "Builder";
        // Licensed products PRODUCT_{BUILDER,STARS,........}
        public static string PRODUCT_GEM = "GEM";
        public static string PRODUCT_IMEX = "IMEX";
        public static string PRODUCT_RESULTS = "Results";
        public static string PRODUCT_STARS = "STARS";
        public static string PRODUCT_WELLWHIZ = "WellWhiz";
        public static string PRODUCT_WINPROP = "WinProp";
        public static string PRODUCT_CMOSTSTUDIO = "CmostStudio";

        // Wrapper for 64 bit library
        private class Secure64Wrapper
        {
            /// <summary>
            /// Every entry point binds to the same native library by name. Strings without an
            /// explicit MarshalAs use the DllImport default, ANSI.
            /// </summary>
            [DllImport("cmgsecure.dll")]
            public static extern int secure_identify(
                [MarshalAs(UnmanagedType.LPStr)] string ApplicationName,
                [MarshalAs(UnmanagedType.LPStr)] string ApplicationVersion,
                UInt32 ApplicationNameLength,
                UInt32 ApplicationVersionLength);

            /// <summary>
            /// All eight values are passed by reference so the library can write results back into
            /// the caller's variables.
            /// </summary>
            [DllImport("cmgsecure.dll")]
            public static extern int secure_getresources(
                ref float Multiplier,                   // Unram feature, purchased simultaneous jobs ie 1.5 for 50% purchased, 2.5 for two purchased etc
                ref UInt32 NumberOfGridBlocks,          // Unram feature, set when License Manager is getting all products
                ref UInt32 NumberOfThreads,             // Unram feature, set when License Manager is getting all products
                ref UInt32 NumberOfWells,               // Set when License Manager is getting all products
                ref UInt32 WaitTime,                    // Don't care - the library handles all queueing automatically
                ref UInt32 Options,                     // Unram feature, optional features available with the product, ORed with OPTION_{CMOST,DYNAGRID,....}
                ref UInt32 Handshake1,                  // On input should equal the expected handshake value, on ouput equals handshake2
                ref UInt32 Handshake2);                 // On input should equal Handshake1

            /// <summary>
            /// On return, HandshakeValue has been overwritten with the library's key value.
            /// </summary>
            [DllImport("cmgsecure.dll")]
            public static extern int secure_update(ref UInt32 HandshakeValue);  // The returned VALUE pointed to is a special key value

            [DllImport("cmgsecure.dll")]
            public static extern int secure_release();          // Release resource collection

            [DllImport("cmgsecure.dll")]
            public static extern void secure_getnumberofcopyrightlines
            (
                ref UInt32 NumberOfLines
            );

            /// <summary>
            /// The StringBuilder is marshalled as a writable character buffer of its current
            /// capacity. BufferSize tells the library how much room that buffer has.
            /// </summary>
            [DllImport("cmgsecure.dll")]
            public static extern void secure_getcopyrightline
            (
                ref UInt32 LineNumber,
                ref UInt32 ActualLength,
                StringBuilder Buffer,
                ref UInt32 BufferSize
            );

            /// <summary>
            /// The buffer pointer is handed over once, in the constructor, and read later by
            /// ProcessError. The memory must therefore stay allocated across every later call into
            /// the library.
            /// </summary>
            [DllImport("cmgsecure.dll")]
            public static extern int secure_setoutput(ref UInt32 OutputType, IntPtr BufferInUnmanagedMemory, UInt32 BufferLength);

            [DllImport("cmgsecure.dll")]
            public static extern UInt32 secure_calculatechecksum(ref UInt32 Seed, string Source);

            [DllImport("cmgsecure.dll")]
            public static extern UInt32 secure_ecs(ref UInt32 PlainSource);

            [DllImport("cmgsecure.dll")]
            public static extern UInt32 secure_getdatacollectionlevel(string ApplicationName, string ServerHost, UInt32 Ignore1, UInt32 Ignore2);
        }
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process.
        /// </summary>
        private static readonly bool Is64Bit = IntPtr.Size == 8 ? true : false;

        /// <summary>
        /// The members are implicitly numbered 0 to 5, so OTYPE_BUFFER is 4. The value is cast to
        /// uint and sent to the library, so the order must match the library's numbering.
        /// </summary>
        private enum ErrorOutputType
        {
            OTYPE_DEFAULT,
            OTYPE_STANDARD_OUT,
            OTYPE_STANDARD_ERROR,
            OTYPE_FILEPOINTER,
            OTYPE_BUFFER,
            OTYPE_MESSAGEBOX
        };

        /// <summary>
        /// The bits combine. For example, OPTION_CMOST | OPTION_DYNAGRID gives 0x00000003.
        /// </summary>
        [Flags]
        public enum OptionFlags
        {
            OPTION_CMOST = 0x00000001,
            OPTION_DYNAGRID = 0x00000002,
            OPTION_FORGAS = 0x00000004,
            OPTION_GAPANDRESOLVE = 0x00000008,
            OPTION_IMEX_IAM = 0x00010000,
            OPTION_STARS_ARCSANDTRANSPORT = 0x00100000,
            OPTION_STARS_THIRDPARTYOPTIONS1 = 0x00200000,
        }

        /// <summary>
        /// The members are implicitly numbered 0 to 15, from SUCCESS = 0 to UNKNOWNOUTPUTTYPE = 15.
        /// Library results are cast straight to this enum, so inserting or reordering members
        /// changes what a code means. A number outside 0 to 15 still casts without error.
        /// </summary>
        public enum ReturnCode
        {
            SUCCESS,                // Your application was found to have the correct license
                                    // the Resources structure is filled, now build the list of products, and
                                    // number of licenses for each
            BADNAME,                // Caller's application name was bad
            BADVERSION,             // Caller's application version was bad
            BADMULTIPLIER,          // Internal multiplyer was bad (ONLY CALLED BY WINPROP)
            BADUPDATEHANDSHAKE,     // Internal error: sent to secure_update or secure_release, never sent to the library caller
            CMOSTSETBADLY,          // Returned from secure_getresources when CMOST connected but no CMOST license available
            NOMATCHINGPRODUCTSINLIST,// Existing product license list's last line is bad; returned by secure_getresources
            PARALLELSETBADLY,        // The number of simultaneous jobs beyond the first was bad
            OPTIONSETBADLY,          // Data was in options field but there are no applicable options licensed
            NOLICENSEDPRODUCTSATALL, // Found no products licensed for this program
            MISSINGFEATURES,        // One of GRID BLOCKS, THREADS, MULTIPLIER, NAME,
                                    // VERSION, or OPTION are missing, set all to negative 1
            FEATURESLACKKEYS,       // Missing expire date, serial number, or customer ID, set all responses to negative 1 in non-secure mode
            CHECKOUTTIMEDOUT,       // WaitTime exceeded when trying to get a license for a new job
                                    // (will not return if graceful wait mode applies, only if not enough licenses are installed)
            SYSTEMFAILURE,          // I/O system and shared memory failure, built in self-test failure, etc....
            TOOMANYWELLS,           // More wells defined in INDATA (using HISTORY, PRODUCER,
                                    // INJECTOR, or OPERATE) than you have licensed.
            UNKNOWNOUTPUTTYPE       // Performs same action as CMOST_DEFAULT for secure_setoutput (or GEM for GEM)
        }

        /// <summary>
        /// This holds the result of the most recent library call, including secure_identify from
        /// the constructor.
        /// </summary>
        private ReturnCode MyLastReturnCode;
        private IntPtr MyErrorStringBuffer = IntPtr.Zero;
        private string MyLastErrorMessage = string.Empty;

        /// <summary>
        /// The constructor never throws on a bad licence, so callers must check LastReturnCode
        /// afterwards. ProcessError is not called here, so LastErrorMessage stays empty even when
        /// identify fails.
        /// </summary>
        public SYVOLIASecure(string ApplicationName, string ApplicationVersion)
        {
            // The lengths are UTF-16 character counts, which equal the ANSI byte counts only for
            // single-byte characters. A null argument throws on .Length before the library is
            // reached.
            MyLastReturnCode = ((ReturnCode)(Secure64Wrapper.secure_identify(ApplicationName, ApplicationVersion, (uint)ApplicationName.Length, (uint)ApplicationVersion.Length)));
            Int32 buffSize = 512;
            // AllocHGlobal does not initialise the memory. The text is read only after a call
            // returns a code other than SUCCESS.
            MyErrorStringBuffer = Marshal.AllocHGlobal(buffSize);
            Marshal.StringToHGlobalAnsi(string.Empty);
            // Buffer output sends library messages into MyErrorStringBuffer, where ProcessError
            // can read them.
            UInt32 otype = (uint)ErrorOutputType.OTYPE_BUFFER;
            Secure64Wrapper.secure_setoutput(ref otype, MyErrorStringBuffer, (uint)buffSize);
        }

        public ReturnCode LastReturnCode
        {
            get
            {
                return MyLastReturnCode;
            }
        }

        public string LastErrorMessage
        {
            get
            {
                return MyLastErrorMessage;
            }
        }

        /// <summary>
        /// On SUCCESS the message is cleared. For any other code it is read as a null-terminated
        /// ANSI string from the shared 512-byte buffer.
        /// </summary>
        private void ProcessError(ReturnCode ReturnedCode)
        {
            if (ReturnedCode == ReturnCode.SUCCESS)
                MyLastErrorMessage = string.Empty;
            else
                MyLastErrorMessage = Marshal.PtrToStringAnsi(MyErrorStringBuffer);
            Marshal.StringToHGlobalAnsi(string.Empty);
        }

        public ReturnCode ReleaseLicenses()
        {
            MyLastReturnCode = (ReturnCode)Secure64Wrapper.secure_release();
            ProcessError(MyLastReturnCode);
            return MyLastReturnCode;
        }

        /// <summary>
        /// Releases the licences held and frees the message buffer the library writes into.
        /// </summary>
        public void Dispose()
        {
            if (MyErrorStringBuffer == IntPtr.Zero) { return; }
            try { ReleaseLicenses(); }
            finally
            {
                Marshal.FreeHGlobal(MyErrorStringBuffer);
                MyErrorStringBuffer = IntPtr.Zero;
            }
        }


        /// <summary>
        /// The one local, unused, is passed by reference for seven slots, so the library sees a
        /// single location for all of them and every output is discarded. Both handshake inputs are
        /// 0, and the multiplier starts at 1.0.
        /// </summary>
        public ReturnCode GetMainLicense()
        {
            float mul = 1.0f;
            UInt32 unused = 0;
            MyLastReturnCode = (ReturnCode)Secure64Wrapper.secure_getresources(ref mul, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused, ref unused);
            ProcessError(MyLastReturnCode);
            return MyLastReturnCode;
        }

        public ReturnCode GetResources(
                ref float Multiplier,                   // Unram feature, purchased simultaneous jobs ie 1.5 for 50% purchased, 2.5 for two purchased etc
                ref UInt32 NumberOfGridBlocks,          // Unram feature, set when License Manager is getting all products
                ref UInt32 NumberOfThreads,             // Unram feature, set when License Manager is getting all products
                ref UInt32 NumberOfWells,               // Set when License Manager is getting all products
                ref UInt32 WaitTime,                    // Don't care - the library handles all queueing automatically
                ref UInt32 Options,                     // Unram feature, optional features available with the product, ORed with OPTION_{CMOST,DYNAGRID,....}
                ref UInt32 Handshake1,                  // On input should equal the expected handshake value, on ouput equals handshake2
                ref UInt32 Handshake2)                  // On input should equal Handshake1
        {
            MyLastReturnCode = (ReturnCode)Secure64Wrapper.secure_getresources(ref Multiplier, ref NumberOfGridBlocks, ref NumberOfThreads, ref NumberOfWells, ref WaitTime, ref Options, ref Handshake1, ref Handshake2);
            ProcessError(MyLastReturnCode);
            return MyLastReturnCode;
        }

        /// <summary>
        /// Handshake is in/out. After the call it holds the library's key value, not the value
        /// passed in.
        /// </summary>
        public ReturnCode Update(ref UInt32 Handshake)
        {
            MyLastReturnCode = (ReturnCode)Secure64Wrapper.secure_update(ref Handshake);
            ProcessError(MyLastReturnCode);
            return MyLastReturnCode;
        }

        /// <summary>
        /// One 256-character buffer is reused for every line. When the library reports zero lines,
        /// the result is an empty array.
        /// </summary>
        public string[] Copyright
        {
            get
            {
                List<string> ReturnValue = new List<string>();
                UInt32 NumberOfCopyrightLines = 0;
                Secure64Wrapper.secure_getnumberofcopyrightlines(ref NumberOfCopyrightLines);
                StringBuilder CopyrightText = new StringBuilder(256);
                for (UInt32 i = 0; i < NumberOfCopyrightLines; ++i)
                {
                    UInt32 ActualLength = 0;
                    UInt32 BufferLength = (UInt32)CopyrightText.Capacity;
                    // i is passed by reference, so any value the library writes back becomes the
                    // loop counter.
                    Secure64Wrapper.secure_getcopyrightline(ref i, ref ActualLength, CopyrightText, ref BufferLength);
                    ReturnValue.Add(CopyrightText.ToString());
                }
                // This clears LastErrorMessage but leaves LastReturnCode as the previous call set
                // it.
                ProcessError(ReturnCode.SUCCESS);
                return ReturnValue.ToArray();
            }
        }

        /// <summary>
        /// This method is static and needs no instance or prior identify call. nSeed is passed by
        /// reference, so the library may update it.
        /// </summary>
        public static uint CalculateChecksum(ref uint nSeed, string szSource)
        {
            return Secure64Wrapper.secure_calculatechecksum(ref nSeed, szSource);
        }

        public static uint EncryptChecksum(ref uint plainSource)
        {
            return Secure64Wrapper.secure_ecs(ref plainSource);
        }

        /// <summary>
        /// Null arguments are marshalled as null pointers.
        /// </summary>
        public static UInt32 GetDataCollection(string ApplicationName = null, string ServerHost = null, UInt32 Ignore1 = 0, UInt32 Ignore2 = 0)
        {
            return Secure64Wrapper.secure_getdatacollectionlevel(ApplicationName, ServerHost, Ignore1, Ignore2);
        }
    }
}
