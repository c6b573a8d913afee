using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
namespace SYVOLIA
{
    namespace Secure
    {
        /// <summary>
        /// This class wraps and simplifies use of the cmgsecure.dll module, providing robust license checking and copyright initialization.
        ///
        /// Each application using SYVOLIA standard licensing should use an instance of this class to do its security tasks.
        /// The application is needed at construction since nearly all calls into cmgsecure.dll need it.
        /// 
        /// Threading considerations:
        ///
        ///    Within each thread of a multi-threaded application, it is the job of the application developer to create
        ///    exactly one instance of this cmgsecure class per thread, if needed to call its methods. Access to the 
        ///    licensing data held in the secure class remains first-come-first-served.
        ///
        /// </summary>
        partial class SYVOLIASecure : IDisposable
        {
            #region Overly Simple Constructors and Destructor

            /// <summary>
            /// Default constructor in case it's nice to call identify later (very likely).
            /// </summary>
            public SYVOLIASecure()
            {
            }

            /// <summary>
            /// This constructor automatically calls identify with the given app name and version parameters.
            /// Note that it doesn't send information to data collection; this is optional.
            /// </summary>
            /// <param name="ApplicationName"> The name of the application to provide to secure_identify </param>
            /// <param name="ApplicationVersion"> The version of the application to provide to secure_identify </param>
            public SYVOLIASecure(string ApplicationName, string ApplicationVersion)
            {
                // The lengths passed are String.Length, a count of .NET characters. The native
                // return code is kept as LastReturnCode so a caller can check identify right after
                // construction.
                this.MyLastReturnCode = (ReturnCode)SecureWrapper.secure_identify
                                                    (ApplicationName,               // Name
                                                     ApplicationVersion,            // Version 
                                                     (uint)ApplicationName.Length,  // Length of name 
                                                     (uint)ApplicationVersion.Length); // Length of version

                                                     
                // The same size is passed to secure_setoutput below, so the dll is told exactly
                // how much room it has.
                const int BufferSize = 512;     // Allow for a return message of 512 ascii characters.
                // AllocHGlobal memory is not moved by the garbage collector, so the dll can keep
                // this pointer and write into it during later calls. This object owns the buffer
                // and ProcessError reads from it.
                this.MyErrorStringBuffer = Marshal.AllocHGlobal(BufferSize);
                // AllocHGlobal does not clear memory, so a zero first byte is needed for the
                // buffer to read as an empty ANSI string before the dll writes anything.
                Marshal.WriteByte(this.MyErrorStringBuffer, 0); // Initialize with empty string in case we're growing over an old buffer.

                // Immediately set the buffering for secure's output to be to our string buffer.
              uint EOTBufferOutput = (uint)ErrorOutputType.OTYPE_BUFFER;
                // Output is redirected only after identify has run, so any message from
                // secure_identify is not captured here. The return value is discarded, which
                // leaves LastReturnCode holding identify's result. LastErrorMessage stays empty
                // because ProcessError is not called in this constructor.
                SecureWrapper.secure_setoutput(
                                            ref EOTBufferOutput,    // I want to be set up to output to a private buffer.
                                            MyErrorStringBuffer,    // It's in this here buffer.
                                            BufferSize);            // which is this big.
            }


            /// <summary>
            /// Releases the licences held and frees the message buffer the dll writes into.
            /// </summary>
            public void Dispose()
            {
                if (this.MyErrorStringBuffer == IntPtr.Zero)
                    return;
                try
                {
                    this.ReleaseLicenses();
                }
                finally
                {
                    Marshal.FreeHGlobal(this.MyErrorStringBuffer);
                    this.MyErrorStringBuffer = IntPtr.Zero;
                }
            }

            #endregion Overly Simple Constructors and Destructor


            #region Flags: LastReturnCode, LastErrorMessage

            /// <summary>
            /// Use this to get the last return code from any call to a license-checking function, if you need immediate error checking.
            /// </summary>
            public ReturnCode LastReturnCode
            {
                // Every wrapper method that calls ProcessError overwrites this, so it only
                // describes the most recent such call on this instance.
                get { return this.MyLastReturnCode; }
            }
            /// <summary>
            /// Holds 0 (SUCCESS) after the default constructor, before any call has been made.
            /// </summary>
            private ReturnCode MyLastReturnCode;

            /// <summary>
            /// Use this to get the last error message number from any call to a license-checking function, if you need immediate error checking.
            /// </summary>
            public string LastErrorMessage
            {
                get { return this.MyLastErrorMessage; }
            }
            /// <summary>
            /// Stays empty until ProcessError runs after a checkout, release or update call.
            /// </summary>
            private string MyLastErrorMessage = String.Empty;


            #endregion Flags: LastReturnCode, LastErrorMessage


            #region Marshalling Helper Functions (not exposed in public)

            /// <summary>
            /// This function processes the secure_setoutput buffer and converts it to a .NET string, depending on the return code.
            /// </summary>
            private void ProcessError(ReturnCode ReturnedCode)
            {
                // Only SUCCESS discards the text. Any non-zero code, including warnings such as
                // THIRTY_DAY_LICENSE_WARNING (39), keeps whatever the dll wrote up to the first
                // zero byte. After the default constructor the buffer pointer is IntPtr.Zero, and
                // PtrToStringAnsi then returns null.
                if (ReturnedCode == ReturnCode.SUCCESS)
                    this.MyLastErrorMessage = String.Empty;
                else
                    this.MyLastErrorMessage = Marshal.PtrToStringAnsi(this.MyErrorStringBuffer);

                // Clearing the first byte means the next failure reads only text written after
                // this point, not a message left over from an earlier call.
                if (this.MyErrorStringBuffer != IntPtr.Zero)
                    Marshal.WriteByte(this.MyErrorStringBuffer, 0); // Re-initialize with empty string.
            }
            

            #endregion Marshalling Helper Functions (not exposed in public)


            #region Main Checkout Methods: ReleaseLicense, GetMainLicense and GetResources

            /// <summary>
            /// Release the license(s) held. There's no way to explicitly get a license back after calling this method; it's SYVOLIASecure's first and last request for licenses.
            /// </summary>
            public ReturnCode ReleaseLicenses()
            {
                // The result is recorded and its message processed, in the same way as the
                // checkout calls.
                this.MyLastReturnCode = (ReturnCode)SecureWrapper.secure_release();

                this.ProcessError(this.MyLastReturnCode);
                return this.MyLastReturnCode;
            }
            
            /// <summary>
            /// Try to get a checkout on the main license with the default options.
            /// </summary>
            public ReturnCode GetMainLicense()
            {
                // This is the default request: multiplier 1.0, and zero for grid blocks, threads,
                // wells, wait time (no waiting), options and both handshakes, matching the
                // defaults documented on GetResources.
                float Multiplier = 1.0f;
                // One variable is passed by ref for all seven uint parameters. Whatever the dll
                // writes back into them is not read afterwards.
                uint DefaultValue = 0;

                this.MyLastReturnCode = (ReturnCode)SecureWrapper.secure_getresources(
                                            ref Multiplier,
                                            ref DefaultValue,
                                            ref DefaultValue,
                                            ref DefaultValue,
                                            ref DefaultValue,
                                            ref DefaultValue,
                                            ref DefaultValue,
                                            ref DefaultValue);

                this.ProcessError(this.MyLastReturnCode);
                return this.MyLastReturnCode;
            }
            
            /// <summary>
            /// Try to get a checkout with the options and return resources desired.
            /// </summary>
            /// <param name="Multiplier"> Indicates how large a model is wanted. Default is 1.0. Objects are returned, if possible, so that using this model would run for its default wait time or less. </param>
            /// <param name="NumberOfGridBlocks"> Indicates how many grid blocks a model would need. Default is 0. Objects are returned, if possible, to accommodate at least this number of grid blocks. </param>
            /// <param name="NumberOfThreads"> Indicates how many threads are desired from the license. Default is 0. Objects are returned, if possible. </param>
            /// <param name="NumberOfWells"> Indicates how many wells a model would need. Default is 0. Objects are returned, if possible, to accommodate at least this number of wells. </param>
            /// <param name="WaitTime"> Indicates how long secure should wait to get a license of this capability, if none is immediately available.  Default is 0 (no waiting). </param>
            /// <param name="Options"> Bitmask containing the possible license options desired. For max compatibility be sure to have code that deals with all licenses: using only the old licenses, or some mix of old and new sets (IMEX or STARS). </param>
            /// <param name="Handshake1"> The first component of a secret key calculated by code relying on this licensing: should change according to program conditions to enforce certain conditions. </param>
            /// <param name="Handshake2"> The second component of a secret key calculated by code relying on this licensing: should change according to program conditions to enforce certain conditions. </param>
            public ReturnCode GetResources(
                                        ref float Multiplier, ref uint NumberOfGridBlocks, ref uint NumberOfThreads, ref uint NumberOfWells,
                                        ref uint WaitTime, ref uint Options, ref uint Handshake1, ref uint Handshake2)
            {
                // Every argument is passed by ref, so values the dll writes back are visible to
                // the caller after return, whatever the return code.
                this.MyLastReturnCode = (ReturnCode)SecureWrapper.secure_getresources(
                                            ref Multiplier, ref NumberOfGridBlocks, ref NumberOfThreads, ref NumberOfWells,
                                            ref WaitTime, ref Options, ref Handshake1, ref Handshake2);

                this.ProcessError(this.MyLastReturnCode);
                return this.MyLastReturnCode;
            }

            /// <summary>
            /// Heartbeat indicating the program is still running and ready to use the license(s).
            /// WARNING: THIS HANDSHAKE BEHAVIOUR IS SET IN THE LICENSE! PLEASE DON'T FORGET TO PUT THE HANDSHAKE IN SO AS TO BE COMPATIBLE WITH ALL TYPES OF LICENSES.
            /// </summary>
            public ReturnCode Update(ref uint Handshake)
            {
                // The handshake is passed by reference, so any value the dll writes into it
                // reaches the caller.
                this.MyLastReturnCode = (ReturnCode)SecureWrapper.secure_update(ref Handshake);

                this.ProcessError(this.MyLastReturnCode);
                return this.MyLastReturnCode;
            }



            #endregion Main Checkout Methods: ReleaseLicense, GetMainLicense and GetResources

            #region Copyright Utility

            /// <summary>
            /// Returns the copyright string array sent by the licensing dll.
            /// </summary>
            public String[] Copyright
            {
                get
                {
                    List<String> TheCopyright = new List<String>();
                    
                    uint NumberOfCopyrightLines = 0;
                    // This call returns no code. If the count stays 0, the property returns an
                    // empty array.
                    SecureWrapper.secure_getnumberofcopyrightlines(ref NumberOfCopyrightLines);

                    // One 256-character builder is reused for every line. Its capacity is what
                    // gets reported to the dll as the available space.
                    StringBuilder Paragraph = new StringBuilder(256);

                    // The loop index is passed by ref, so a value the dll wrote back into it would
                    // change which line is read next.
                    for (uint LineNumber = 0; LineNumber < NumberOfCopyrightLines; ++LineNumber)
                    {
                        // Both are reset on every pass because the dll may overwrite them during
                        // the previous call.
                        uint ActualLength = 0;
                        uint BufferSize = (uint)Paragraph.Capacity;
                        // After the call the builder holds the text marshalled back for this line.
                        // A line longer than the capacity cannot be returned whole.
                        SecureWrapper.secure_getcopyrightline(ref LineNumber, ref ActualLength, Paragraph, ref BufferSize);

                        TheCopyright.Add(Paragraph.ToString());
                    }

                    // This clears LastErrorMessage and the native buffer. LastReturnCode is left
                    // unchanged by this property.
                    this.ProcessError(ReturnCode.SUCCESS);
                    return TheCopyright.ToArray();
                }
            }


            #endregion Copyright Utility

            /// <summary>
            /// Calculates a checksum on the given seed and source string.
            /// </summary>
            /// <param name="nSeed">Seed integer</param>
            /// <param name="szSource">Source string</param>
            /// <returns>Checksum</returns>
            public static uint CalculateChecksum(ref uint nSeed, string szSource)
            {
                // Static, so it never touches LastReturnCode or LastErrorMessage.
                return SecureWrapper.secure_calculatechecksum(ref nSeed, szSource);
            }

            /// <summary>
            /// encrypt the plain source value.
            /// </summary>
            /// <param name="plainSource">Unencrypted source</param>
            /// <returns>Encrypted string</returns>
            public static uint EncryptChecksum(ref uint plainSource)
            {
                // The dll's uint result is returned as it is, with no error processing.
                return SecureWrapper.secure_ecs(ref plainSource);
            }

            /// <summary>
            /// Null defaults are passed to the dll as null strings. The result is returned directly
            /// and is not stored in LastReturnCode.
            /// </summary>
            public uint GetDataCollection(string ApplicationName = null, string ServerHost = null, uint Ignore1 = 0, uint Ignore2 = 0)
            {
                return SecureWrapper.secure_getdatacollectionlevel(ApplicationName, ServerHost, Ignore1, Ignore2);
            }

            #region ApplicationNames
            // EACH APPLICATION USING THIS DLL SHOULD USE ONE OF THESE STRINGS AS THE ApplicationName
            // IN THE call TO SYVOLIASecure::identify(...)
            //
            // THOSE APPLICATIONS WITH MULTIPLE MODULES CAN USE DIFFERENT ApplicationNames IN
            // THEIR CALLS TO identify() TO DIFFERENTIATE THOSE MODULES. FOR EXAMPLE, STARS
            // HAS MODULES:
            //
            //  STARS-ST  FOR THE THERMAL SIMULATOR
            //  STARS-WH  FOR THE WORKHORSE SIMULATOR ETC.
            public static string PRODUCT_BUILDER            = "Builder";
            public static string PRODUCT_CEDIT              = "cEDIT";
            public static string PRODUCT_GEM                = "GEM";
            public static string PRODUCT_IMEX               = "IMEX";
            public static string PRODUCT_OUTBOARDEDITOR     = "Outboard Editor";
            public static string PRODUCT_PETREL_PLUGIN      = "SYVOLIA Petrel Plugin";
            public static string PRODUCT_RESULTS            = "Results";
            public static string PRODUCT_STARS              = "STARS";
            public static string PRODUCT_WELLWHIZ           = "WellWhiz";
            public static string PRODUCT_WINPROP            = "WinProp";
            public static string PRODUCT_CMOSTSTUDIO        = "CmostStudio";
            public static string PRODUCT_CMOSTSTUDIOCORE    = "CmostStudioCore";
            /// <summary>
            /// App.getProductLicense sends this name to identify.
            /// </summary>
            public static string PRODUCT_CFORCE             = "CFORCE";
            #endregion


            /// <summary>
            /// A flat-out internal class for holding the function calls that P/Invoke into cmgsecure.dll.
            /// </summary>
            private class SecureWrapper
            {
                /// <summary>
                /// With no CharSet set, DllImport marshals String arguments as null-terminated ANSI
                /// text. This applies to every string parameter in this class.
                /// </summary>
                [DllImport("cmgsecure.dll")]
                public static extern int secure_identify(String ApplicationName, String ApplicationVersion,
                                                        uint ApplicationNameLength, uint ApplicationVersionLength);

                /// <summary>
                /// Callers cast the int results to ReturnCode. A value with no named member still
                /// casts without error, and its ToString gives the number.
                /// </summary>
                [DllImport("cmgsecure.dll")]
                public static extern int secure_getresources(
                                        ref float Multiplier, ref uint NumberOfGridBlocks, ref uint NumberOfThreads, ref uint NumberOfWells,
                                        ref uint WaitTime, ref uint Options, ref uint Handshake1, ref uint Handshake2);

                [DllImport("cmgsecure.dll")] 
                public static extern int secure_update(ref uint HandshakeValue);

                [DllImport("cmgsecure.dll")] 
                public static extern int secure_release();
                
                [DllImport("cmgsecure.dll")]
                public static extern void secure_getnumberofcopyrightlines(ref uint NumberOfLines);

                /// <summary>
                /// A StringBuilder is marshalled as an in/out character buffer whose size comes
                /// from its capacity.
                /// </summary>
                [DllImport("cmgsecure.dll")]
                public static extern void secure_getcopyrightline(ref uint LineNumber, ref uint ActualLength, StringBuilder Buffer, ref uint BufferSize);

                /// <summary>
                /// The pointer must stay valid for as long as the dll may write to it, which is why
                /// it points to AllocHGlobal memory and not a managed array.
                /// </summary>
                [DllImport("cmgsecure.dll")]public static extern int secure_setoutput( ref uint OutputType, IntPtr BufferInUnmanagedMemory, uint BufferLength );

                /// <summary>
                /// Source is sent as ANSI text, as with the other string parameters.
                /// </summary>
                [DllImport("cmgsecure.dll")] public static extern uint secure_calculatechecksum( ref uint Seed, string Source );
                [DllImport("cmgsecure.dll")] public static extern uint secure_ecs( ref uint PlainSource );

                [DllImport("cmgsecure.dll")] public static extern uint secure_getdatacollectionlevel( String ApplicationName, String ServerHost, uint Ignore1, uint Ignore2);
            }


        
            #region PROBABLY HIDE: ErrorOutput, OptionFlags and ReturnCodes
            #region Flags
            /// <summary>
            /// Values combine with bitwise OR, for example OPTION_ISEGWELLS | OPTION_MPI = 0x60
            /// (96). GetResources takes Options as a uint, so a combination must be cast.
            /// </summary>
            [Flags]
            public enum OptionFlags : int
            {
                OPTION_DYNAGRID                      = 0x00000002,  // 2
                OPTION_FORGAS                        = 0x00000004,  // 4
                OPTION_GAPANDRESOLVE                 = 0x00000008,  // 8
                OPTION_COMBINATIVE                   = 0x00000010,  // 16
                OPTION_ISEGWELLS                     = 0x00000020,  // 32
                OPTION_MPI                           = 0x00000040,  // 64
                OPTION_CQUEST                        = 0x00000080,  // 128
                OPTION_IMEX_IAM                      = 0x00010000,  // 65536 or 0x10000
                OPTION_STARS_ARCSANDTRANSPORT        = 0x00100000,  // 1048576 or 0x100000
                OPTION_STARS_THIRDPARTYOPTIONS1      = 0x00200000   // 2097152 or 0x200000
            }

            /// <summary>
            /// The shown code treats only SUCCESS (0) as success. Warnings such as 19, 20 and 39
            /// are non-zero and are handled like failures by ProcessError and App.
            /// </summary>
            public enum ReturnCode : int
            {
                SUCCESS                                  = 0, // Success! Returned as *retcode or directly from every successful call
                BADNAME                                  = 1, // Mismatch of name string in secure_identify
                BADVERSION                               = 2, // Mismatch of version string in secure_identify. i.e. Your program may be too old!
                BADMULTIPLIER                            = 3, // Bad multiplier value = 0.0 or < 0.0
                BADUPDATEHANDSHAKE                       = 4, // NULL pointer passed to update
                CMOSTSETBADLY                            = 5, // Obsolete
                NOMATCHINGPRODUCTSINLIST                 = 6, // IMEX/STARS/GEM is set wrongly. Obsolete.
                PARALLELSETBADLY                         = 7, // Request for threads but not MPI and also no OpenMP threads
                OPTIONSETBADLY                           = 8, // You can only request one version option (e.g. MPI or threads but not both)
                NOLICENSEDPRODUCTSATALL                  = 9, // First-time calls to license servers return no license features
                MISSINGFEATURES                          = 10, // After filtering license features with given options, none remain
                FEATURESLACKKEYS                         = 11, // Some license features lack key information and so won't check out
                CHECKOUTTIMEDOUT                         = 12, // At least some license features requested have been in use for a time greater than the given time limit
                SYSTEMFAILURE                            = 13, // Some wild system call failed, e.g. UNIX system call gethostname, or Windows GetProcAddress or Windows GetModuleFileName
                TOOMANYWELLS                             = 14, // More wells checked out than license appears to be able to support
                UNKNOWNOUTPUTTYPE                        = 15, // error type not known
                BADPARAMETER                             = 16, // bad parameters for secure functions, secure is not properly initialized
                GRACEPERIODPASSED                        = 17, // Grace period over, license expired
                TOOFEWGRIDBLOCKS                         = 18, // Current model has more grid blocks than the license can support
                GRACEPERIODFIRSTWARNING                  = 19, // Warning about problem
                GRACEPERIODLASTWARNING                   = 20, // Warning about time to shut off
                ALLINUSE_ONCE                            = 21, // this code is returned only once to indicate all these licenses are in use. The client should try checking the next item on its list.
                ALLINUSE_TIMEOUT                         = 22, // exhausted the requested time wait
                WRONGVERSION                             = 23, // features found in license but for the wrong version, e.g. revision 2013028 vs 2013029. i.e. You'll need a newer license.
                NOLICENSESERVERS                         = 24, // Either no LCM_LICENSE_FILE environment variable, or it is set with invalid information.
                VERSIONSAREALLTOOEARLY                   = 25, // no license features qualified because all features in the file appeared to have versions precedent to those allowed by secure_identify
                INTEGRITYCHECKFAIL                       = 26, // Bad data, checksums fail
                NOSUBLICENSEONSERVER                     = 27, // No license in the vendor daemon matches the sub-license file requested by user. This would indicate a mis-configured sublicense file.
                SUBLICENSECHECKOUTFAIL                   = 28, // Error not otherwise identified
                NOTINITIALIZED                           = 29, // The SYVOLIASecure object, if any has not been properly initialized
                NOTIMPLEMENTEDYET                        = 30, // Although cmgsecure could return this value, the software code (e.g. .NET) has not implemented a relied-upon function
                SYSTEMFAILURETIMEOUT                     = 31, // Same as failure, but network timeout along the way
                MISSINGMPI                               = 32, // None of the acceptable versions of OpenMPI or MSMPI are installed.
                GENERIC_THIRDPARTY_ERROR                 = 33, // If the cmgsecure dll cannot provide any more information about other software's failure, and only knows that it failed. Will otherwise defer to SECURE_RETCODE_SYSTEMFAILURE.
                SIMULATOR_FINAL_MESSAGE                  = 34, // A simulator has encountered an error in the middle of its run, or one of its help with licensing. Allows cmgsecure to process the message before releasing its licenses. 
                KILL_ON_UPDATE_DETECTED                  = 35, // A logic error or failure was detected by a stored failure variable checked at secure_update. E.g. no interprocess handshake, multithreaded access to same license
                INVALID_SECURITY_TASK                    = 36, // For calling some security task which can't be identified by this dll.
                GENERIC_UPDATE_FAILURE                   = 37, // For cases where something went wrong at the main update part of the security code, but which have no more distinct interpretation
                ALL_FEATURES_FILTERED_OUT                = 38, // A last-check return code distinguishing all features failing from practically no working license files.
                THIRTY_DAY_LICENSE_WARNING               = 39, // The license files found all are 30-day licenses, and the license will expire soon. We carry on with results but the return code is non-zero.
                DATACOLLECTION_FAIL                      = 40, // One or two of currenter products, OS.
                DATACOLLECTION_IN_GRACE                  = 41, // One or two of currenter products, OS.
                DATACOLLECTION_CURLERROR                 = 42, // CURL lib had some kind of error, probably at pinging.
                BAD_SESSION_ID                           = 43, // The cid you used is extremely corrupt and cannot even be converted into a NUM_ID, not in total log length ranges, or something (But this might be unknowable).
                NOLICENSESERVERSDURINGINIT               = 44, // Returned specially during secure_init: no license server environment is set yet: there's no reason to indicate this failure mid-stream after a set of resources is checked out.
                SUBLICENSECHECKINFAIL                    = 45, // Error with sublicense check in.
                GENERIC_ERROR_WITHMESSAGE                = 98, // Some other business logic things can happen internal to cmgsecure.dll (like memory failures) which should be ignored and continued as cleanly as possible, but whose outcome throws a generic error (this one). Should be sent with a message.
                GENERIC_ERROR                            = 99, // Provided for error results where secure is already finished or otherwise bypassed. Gateway can evaluate without needing to replicate condition logic or worry later about new error codes being returned.
                ROAMINGLICENSE                           = 1001
            };

            /// <summary>
            /// Only OTYPE_BUFFER (4) is used here. It is passed to secure_setoutput as a uint by
            /// reference.
            /// </summary>
            enum ErrorOutputType : int 
            {
              OTYPE_DEFAULT         = 0,  // DEFAULT
              OTYPE_STANDARD_OUT    = 1,  // STDOUT
              OTYPE_STANDARD_ERROR  = 2,  // STDERR
              OTYPE_FILEPOINTER     = 3,  // FILE POINTER
              OTYPE_BUFFER          = 4,  // BUFFER
              OTYPE_MESSAGEBOX      = 5   // WIN MESSAGE BOX
            };
            #endregion Flags

            #region Helper Data
            /// <summary>
            /// This string receives error messages from cmgsecure.dll, unpacked from unmanaged memory (see ProcessError method).
            /// </summary>
            private IntPtr MyErrorStringBuffer = IntPtr.Zero;

            /// <summary>
            /// True only in a 64-bit process, where IntPtr.Size is 8; a 32-bit process gets 4.
            /// </summary>
            static readonly bool Is64Bit = (IntPtr.Size == 8);
            #endregion Helper Data



        #endregion PROBABLY HIDE: ErrorOutput, OptionFlags and ReturnCodes

        }
    }
}
