using System;
using System.Runtime.InteropServices;

// SMBIOS: The System Management BIOS
// https://en.wikipedia.org/wiki/System_Management_BIOS#SMBIOS_reference_specification
namespace Microsoft.Apps.MediaFeaturesInformation
{
    /// <summary>
    /// Throws Win32Exception when firmware tables cannot be read; only BadSMBIOSDataException is
    /// caught inside.
    /// </summary>
    public static class MediaFeaturesInformation
    {
        /// <summary>
        /// Gets a value indicating whether HEVC codec is supported by the system.
        /// </summary>
        /// <value>
        ///   true if device supports HEVC codec; otherwise, false.
        /// </value>
        public static bool IsHEVCSupported
        {
            get
            {
                try
                {
                    var smbios = new SMBIOS();
                    // The Lenovo-specific checks run only after the manufacturer string matches,
                    // so the registry is never read on other machines.
                    if (IsManufacturerLenovo(smbios))
                    {
                        // Lenovo devices with country code Germany and the United States support disabling HEVC codec by enabling the ‘Disable HEVC’ system BIOS Setting
                        // If the BIOS setting is enabled, a registry value is also found in [HKEY_LOCAL_MACHINE\SOFTWARE\Lenovo\Customer Feedback]:
                        //   its name is a hash of the system's guid and its data a hash of the device's serial number.
                        if (IsLenovoCountryCodeGermanyOrUnitedStates(smbios) ||
                            LenovoCustomerFeedbackRegistry.IsHEVCDisableKeyFound(smbios))
                        {
                            return false;
                        }
                    }
                }
                catch (BadSMBIOSDataException)
                {
                    // If any problem parsing the manufacturer data, then default to allowing HEVC
                }
                // Reached for non-Lenovo machines, for Lenovo machines failing both checks and for
                // malformed table data.
                return true;
            }
        }

        /// <summary>
        /// Check the Manufacturer string in the SMBIOS data to see if it is a Lenovo device
        /// </summary>
        /// <param name="smbios">The loaded SMBIOS data</param>
        /// <returns>True if the device is determined to be manufactured by Lenovo, otherwise false</returns>
        internal static bool IsManufacturerLenovo(SMBIOS smbios)
        {
            if (smbios.TryFindTable(1 /* System Information */, out var managementTableType1))
            {
                // Byte 4 of the System Information table is the string number of the manufacturer.
                byte stringNumber = managementTableType1[4];
                if (smbios.TryFindString(managementTableType1, stringNumber, out var manufacturer))
                {
                    // The comparison ignores case, but surrounding spaces or a longer name make it
                    // fail.
                    return System.Text.Encoding.UTF8.GetString(manufacturer).Equals("Lenovo", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        /// <summary>
        /// Check the OEM strings in the SMBIOS data to see if it has a copy of the Lenovo country determined on the manufacturer line. Should be Country - CC
        /// This is not the same as the ISO(ish) format used in many places, hence this more complicated test
        /// </summary>
        /// <param name="smbios">The loaded SMBIOS data</param>
        /// <returns>True if the system country is identified to be Germany or the United States.</returns>
        /// <exception cref="BadSMBIOSDataException">Thrown when the SMBIOS data is invalid.</exception>
        internal static bool IsLenovoCountryCodeGermanyOrUnitedStates(SMBIOS smbios)
        {
            // OEM Strings (Type 11) Table
            if (smbios.TryFindTable(11, out var oemString))
            {
                // Byte 4 of the OEM Strings table is the count of strings; zero means none, and
                // the loop does not run.
                byte count = oemString[4];
                for (int i = 1; i <= count; i++)
                {
                    if (smbios.TryFindString(oemString, i, out var oemStringData))
                    {
                        // Only these exact byte sequences match; case, spacing and any suffix must
                        // all agree.
                        if (oemStringData.SequenceEqual("Country - DE"u8) ||
                            oemStringData.SequenceEqual("Country - DE02"u8) ||
                            oemStringData.SequenceEqual("Country - US02"u8))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    class BadSMBIOSDataException : Exception
    {
        public BadSMBIOSDataException()
        {
        }
    }

    /// <summary>
    /// Provides access to raw SMBIOS data of the running OS.
    /// </summary>
    /// <remarks>
    /// SMBIOS Reference Specification
    /// https://www.dmtf.org/standards/smbios
    /// https://en.wikipedia.org/wiki/System_Management_BIOS#SMBIOS_reference_specification
    /// </remarks>
    partial class SMBIOS
    {
        readonly byte[] buffer; // The actual SMBIOS structure from the OS
        /// <summary>
        /// The data begins with an 8-byte header whose last 4 bytes give the length of the table
        /// data that follows.
        /// </summary>
        const int RawSMBIOSDataStructSize = 8; // Size of the basic structure info
        const int RawSMBIOSDataLengthOffset = 4; // Location of the length of the structure data
        const int SMBIOSTableMinimumSize = 6; // Minimum size of an SMBIOS table in bytes

        /// <summary>
        /// Initializes a new instance of the <see cref="SMBIOS"/> class.
        /// </summary>
        /// <exception cref="BadSMBIOSDataException">Thrown when the SMBIOS data is corrupt.</exception>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown when a Win32 error occurs, such as not having sufficient access to read all SMBIOS data.</exception>
        public unsafe SMBIOS()
        {
            // Query the required size of the SMBIOS buffer.
            uint bufferSize = NativeMethods.GetSystemFirmwareTable(NativeMethods.RSMB, 0, null, 0);
            // The first call has no buffer and returns only the needed size; zero means failure,
            // and the last Win32 error is reported.
            if (bufferSize == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            // The cast assumes the size fits in an int.
            buffer = new byte[(int)bufferSize];

            fixed (void* pFirmwareTableBuffer = buffer)
            {
                // Do the real call to obtain SMBIOS buffer.
                uint bytesWritten = NativeMethods.GetSystemFirmwareTable(NativeMethods.RSMB, 0, pFirmwareTableBuffer, buffer.Length);
                // The second call may report fewer bytes than were allocated; any value past the
                // buffer or too small for the header and its stated length is rejected.
                if (bytesWritten == 0)
                {
                    throw new System.ComponentModel.Win32Exception();
                }
                else if (bytesWritten > bufferSize || // See documentation for RawSMBIOSData https://msdn.microsoft.com/en-us/library/windows/desktop/ms724379.aspx
                         bytesWritten < RawSMBIOSDataStructSize ||
                         bytesWritten < RawSMBIOSDataStructSize + MemoryMarshal.Read<uint>(new Span<byte>(buffer, RawSMBIOSDataLengthOffset, 4)))
                {
                    // Invalid SMBIOS. See https://msdn.microsoft.com/en-us/library/windows/desktop/ee416766.aspx
                    throw new BadSMBIOSDataException();
                }
            }
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SMBIOS"/> class using the provided buffer instead of making a native method call.
        /// </summary>
        /// <param name="buffer">The data to use for SMBISO initialization.</param>
        internal SMBIOS(byte[] buffer)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// Search for a specific table within the SMBIOS data.
        /// </summary>
        /// <param name="type">The struct type of table Type</param>
        /// <param name="table">The table</param>
        /// <returns>True if a table of the specified type was found.</returns>
        /// <exception cref="BadSMBIOSDataException">Thrown when the SMBIOS are data is invalid.</exception>
        public bool TryFindTable(byte type, out ReadOnlySpan<byte> table)
        {
            ReadOnlySpan<byte> slice;
            // Every table ends with its string set, closed by two zero bytes, even when it has no
            // strings.
            ReadOnlySpan<byte> terminationChars = stackalloc byte[2] { 0, 0 };

            // The SMBIOS tables begins after the SMBIOS data structue.
            for (slice = new ReadOnlySpan<byte>(buffer).Slice(RawSMBIOSDataStructSize); slice.Length >= SMBIOSTableMinimumSize;)
            {
                // Every table starts with a type byte and then the length of its formatted area.
                byte t = slice[0];
                byte length = slice[1];

                // The table is terminated by two ZERO bytes.
                int tableEnd = slice.Slice(length).IndexOf(terminationChars);
                if (tableEnd == -1)
                {
                    throw new BadSMBIOSDataException();
                }
                // The table span covers the formatted area, the strings and the two closing zeros.
                ReadOnlySpan<byte> tab = slice.Slice(0, length + tableEnd + terminationChars.Length);

                // The first table of the given type wins; any later ones of that type are never
                // seen.
                if (t == type)
                {
                    table = tab;
                    return true;
                }

                // Iterator to next table.
                slice = slice.Slice(tab.Length);
            }
            // Leftover bytes shorter than a table count as corrupt data, not as the end of the
            // list.
            if (slice.Length > 0)
            {
                // The table has extra bytes that do not form a complete table and not just two ZERO bytes at the end.
                throw new BadSMBIOSDataException();
            }
            table = null;
            return false;
        }

        /// <summary>
        /// Find and return the string in a SMBIOS table at specified number.
        /// </summary>
        /// <param name="table">The table to get the string from.</param>
        /// <param name="stringNumber">The index of the string to retrieve.</param>
        /// <param name="stringResult">The returned string. This is a <see cref="ReadOnlySpan{T}"/> that represents that part of the string that is not a part of the state buffer.</param>
        /// <returns><c>True</c> if the string was found; <c>False</c> if the string was not found.</returns>
        public bool TryFindString(ReadOnlySpan<byte> table, int stringNumber, out ReadOnlySpan<byte> stringResult)
        {
            // The Structure Length is the first byte of the structure and is the length of the state area.
            // After the state area is a list of strings that the requeste string will come from.
            byte length = table[1];
            // Strings start right after the formatted area; string numbers are 1-based and zero
            // means no string.
            ReadOnlySpan<byte> stringList = table.Slice(length);

            // A remainder of one byte or less is only the final terminator, so the string number
            // is past the end.
            for (int i = 1; stringList.Length > 1 && i <= stringNumber; i++)
            {
                // The end of a string is its zero byte; an empty string gives a zero-length
                // result.
                int terminationOffset = stringList.IndexOf((byte)0);
                if (i == stringNumber)
                {
                    stringResult = stringList.Slice(0, terminationOffset);
                    return true;
                }
                stringList = stringList.Slice(terminationOffset + 1);
            }
            stringResult = null;
            return false;
        }

        static partial class NativeMethods
        {
            // The 4-character coding of "RSMB" is represented as a hexadecimal number, in multibyte character notation.
            // Thus "RSMB" is 0x52534D42, or 1381190978
            internal const int RSMB = 0x52534D42;

            /// <summary>
            /// Retrieves data from the firmware table provider for a particular table or for all available tables.
            /// </summary>
            /// <param name="firmwareTableProviderSignature">The firmware table provider signature.</param>
            /// <param name="firmwareTableId">The firmware table identifier.</param>
            /// <param name="pFirmwareTableBuffer">A pointer to a buffer that is used to receive the firmware table data.</param>
            /// <param name="bufferSize">The size of the buffer pointed to by the <paramref name="pFirmwareTableBuffer"/> parameter.</param>
            /// <returns>
            /// If <paramref name="pFirmwareTableBuffer"/> is NULL or <paramref name="bufferSize"/> is too small, the return value is the number of bytes required for the firmware table.
            /// If the function succeeds, the return value is the number of bytes written to the buffer.
            /// If the function succeeds, but the size of the table is 0, the return value is 0, and GetLastError returns 0.
            /// If the function fails, the return value is 0.To get extended error information, call GetLastError.
            /// </returns>
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724259.aspx
            [LibraryImport("kernel32.dll", SetLastError = true)]
            internal static unsafe partial uint GetSystemFirmwareTable(int firmwareTableProviderSignature, int firmwareTableId, void* pFirmwareTableBuffer, int bufferSize);
        }
    }
}
