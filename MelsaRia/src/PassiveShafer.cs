using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace MelsaRia
{
    /// <summary>
    /// Managed wrapper over the passive licensing library. Instance methods return the native
    /// result minus securityOffset, so callers must interpret codes against the offset of the same
    /// instance.
    /// </summary>
    public class PassiveShafer
    {
        /// <summary>
        /// Stays 0 until Init runs with nonzero x, y and z. A later Init with any zero keeps the
        /// previous offset, because this field is only assigned inside that branch.
        /// </summary>
        private uint securityOffset;

        /// <summary>
        /// The runtime adds platform-specific prefixes and extensions when probing for this library
        /// name.
        /// </summary>
        public const string PASSIVE_LIBRARY = "PassiveFilechck";

        /// <summary>
        ///     Open the shared library for passive licensing. All setup is stored in the
        ///     DllXMLVariable which contains all XML parameters. Right now this means the LogLevel,
        ///     LogQLen, MaxLogSize. This function must be invoked once before calling any other
        ///     function of the library. There are setup parameters which need to be set
        ///     before calling this function. Without a call to PSLLibOpen(), any other call will
        ///     return an error.
        /// </summary>
        /// <param name="xmlParams">pointer to a buffer style struct DllXMLVariable. Buffer MUST contain a valid XML document.</param>
        /// <returns>
        ///     If success is returned, the user is able to continue. Only return values of less than one are error conditions.
        ///         0: PSL_SUCCESS
        ///         2016: PSL_UNINIT_ERROR Already initialized, a previous call to PSLLibOpen() doesn't match this call.
        ///         3000: PSL_INVALID_PARAMS There was an error with the input parameters. Check for null pointers, negative values, etc.
        ///         3003: PSL_MEMORY_ERROR There was an error with memory allocation.
        ///         3005: PSL_FILE_ERROR There was an error with opening or reading a file.
        ///         3011: PSL_LICENSE_ERROR No valid license was found.
        ///         3012: PSL_LICENSE_EXPIRED License has expired.
        ///         3013: PSL_MAX_USED The the maximum number of users are being used.
        ///         3014: PSL_FEATURE_UNAVAIL The selected feature is unavailable.
        ///         3015: PSL_PRODUCT_UNAVAIL The product is not available for use.
        ///         3032: PSL_MOVED The license was already moved to another machine.
        ///         3055: PSL_CHANGE_PROD Invalid on this server or ID on client.
        ///         3057: PSL_NO_ENTRY There is no enttry, for a licese when trying to Put.
        /// </returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLLibOpen([MarshalAs(UnmanagedType.LPUTF8Str)] string xmlParams);

        /// <summary>
        ///     This closes the library and frees memory.
        ///     The application must call this when it is finish using the library.
        ///     It only needs to be done once.
        /// </summary>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLLibClose();

        /// <summary>
        ///     This returns the error message for the given error number.
        /// </summary>
        /// <param name="pslErrorNo">error number</param>
        /// <param name="errMsg">a variable where the error message will be returned</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetErrorMsg(int pslErrorNo, [MarshalAs(UnmanagedType.LPStr)] out string errMsg);

        /// <summary>
        ///     This function can return the folder location for each specified extension.
        ///     License file is not supported to be returned.
        ///     Log, Config, ReObfKey, and Log File is supported.
        /// </summary>
        /// <param name="extension">the extension the use wants to get back</param>
        /// <param name="filepath">return location ofthe file</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetFilepath([MarshalAs(UnmanagedType.LPUTF8Str)] string extension,
            [MarshalAs(UnmanagedType.LPStr)] out string filepath);

        /// <summary>
        ///     This validates the library to the product. It confirms the specified CustomerID
        ///     and ProductID correctly match. The combination of these 2 values is a unique identifier
        ///     for the product and must be different for each product or application. Any changes made
        ///     can invalidate the seats already deployed to end users so it is an all or nothing change.
        ///     The CustomerID is the number that comes from the All Authentication All Passive.
        ///     ProductID comes from the Product edit page in the All Authentication All Passive.
        /// </summary>
        /// <param name="customerId">the customer ID number for this setup</param>
        /// <param name="productId">the product specific ID number</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLValidateLibrary(int customerId, int productId);

        ///     <summary>
        /// Gets the version of the Passive Shafer Library.
        /// </summary>
        /// <param name="version">String containing the major and minor build.</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetVersion([MarshalAs(UnmanagedType.LPStr)] out string version);

        /// <summary>
        /// This returns a unique ID for a specific client PC/Mac computer.
        /// </summary>
        /// <param name="computerId">Computer ID of the client computer.</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetComputerID([MarshalAs(UnmanagedType.LPStr)] out string computerId);

        /// <summary>
        /// Get the overall status of any license file on a client PC/Mac computer.
        /// The application should check to see if a valid license exists before saying features are not available.
        /// </summary>
        /// <param name="licenseStatus">Status of the license. Read bit code and values; Expired: 1, Invalid: 2, Unactivated: 4, Activated 8, Signed 16, On the computer 32, On a network 64, Matching Product ID 128, Matching Customer ID 256.</param>
        /// <returns>If success is returned, the user is able to continue.
        /// 
        /// Possible errors:
        ///     3036    PSL_NO_LICENSE_CONTAINER    the PSL subsystem has no license container (for instance, SetWorkDir has not been called.
        ///     3037 	PSL_NO_USABLE_LICENSE_CONTAINER 	the license container specified for this machine does not contain usable licenses (likely the file is missing).
        ///     3084	PSL_GET_STATUS_ERROR    the PSL subsystem experienced an error when trying to check license status.
        /// </returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetLicenseStatus(out int licenseStatus);

        /// <summary>
        /// This retrieve a license code.
        /// </summary>
        /// <param name="licenseCode">Retrieved license code from the Admin Tool.</param>
        /// <returns>If success is returned, the user is able to continue.
        /// 
        /// Possible errors:
        ///     3000    PSL_INVALID_PARAMS  A NULL pointer or wrong length, empty string was passed in as a parameter
        ///     3020    PSL_NO_UNACTIVATED_LICENSE_EXISTS   There is no license activation code available.
        ///     3084    PSL_GET_STATUS_ERROR    There was an error getting the license status value, no call to psllibopen or psllibopen failed
        /// </returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetLicenseCode([MarshalAs(UnmanagedType.LPStr)] out string licenseCode);

        /// <summary>
        /// Request a license.
        /// </summary>
        /// <param name="licenseCode">The license to request.</param>
        /// <param name="licenseStatus">Status bitflag, see notes at PSLGetLicenseStatus.</param>
        /// <param name="licenseContainer">
        ///     This is a variable that controls where a license file could be stored since it is possible (but not required)
        ///     that users could be using multiple license containers (more than one seat on a computer). The default
        ///     container works even when there is no container value, or a shared network container file for installed
        ///     software, and does not require using MAC address and/or computer name to make a node-locked license.
        ///     <br/>
        ///     <br/>
        ///     It may be empty/null and if the user is using a shareable license to a network container, then network licensing
        ///     will be used unless this license container is set to something besides the default container.
        /// </param>
        /// <returns>
        /// If success is returned, the user is able to continue.
        /// 
        /// <br/>Possible errors:
        /// <br/>3000    PSL_INVALID_PARAMS  There was an error with the input parameters. Check for null pointers, negative values, etc.
        /// <br/>3322    PSL_NO_CONTAINER_YET    A license container has not been defined yet.  Need to call PSLActivate() first on a node-locked computer using user-defined license container.
        /// </returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLImportLicense([MarshalAs(UnmanagedType.LPUTF8Str)] string licenseCode,
            out int licenseStatus, [MarshalAs(UnmanagedType.LPUTF8Str)] string licenseContainer);

        /// <summary>
        /// This function checks on the status of a feature. The features are user defined in the All Authentication Passive system.
        /// </summary>
        /// <param name="featureName">A null-terminated buffer containing the predefined name of the feature to check on.</param>
        /// <param name="featureStatus">
        ///     Pointer to buffer to return the value of the feature. status is returned as a decimal value. Possible values are:<br/>
        ///     0: Off - Feature is off.<br/>
        ///     1: Disabled - Feature has been disabled.<br/>
        ///     2: Enabled - Feature has been enabled.<br/>
        /// </param>
        /// <returns>If success is returned, the user is able to continue with control of the features.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetFeatureStatus([MarshalAs(UnmanagedType.LPUTF8Str)] string featureName,
            out int featureStatus);

        /// <summary>
        /// Get the value of a user defined field.
        /// </summary>
        /// <param name="udfName">User defined field name.</param>
        /// <param name="udfValue">Result of field.</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetUDFValue([MarshalAs(UnmanagedType.LPUTF8Str)] string udfName,
            [MarshalAs(UnmanagedType.LPStr)] out string udfValue);

        /// <summary>
        /// This function gets the number of available processes set by the admin tool policy.
        /// </summary>
        /// <param name="noProc">maximum number of processes</param>
        /// <param name="availProc">available processes</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLGetNumbAvailProc(out int noProc, out int availProc);

        /// <summary>
        /// This function figures out what memory pointers which are allocated inside the library to the main application.
        /// The main application then needs to free the memory after assignment.
        /// </summary>
        /// <param name="memPtr">This is a variable that allows memory allocated in the library to be referenced by the main application and then freed after the value is put into the main application. For example, by this method for libjavapsl.so, there are calls which return values allocated in the library to the Java part of the application. The Java part of the application will then free the memory after saving the value.</param>
        /// <returns>If success is returned, the user is able to continue.</returns>
        [DllImport(PASSIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSLFree(nint memPtr);

        /// <summary>
        /// This function starts up the license checker.
        /// </summary>
        /// <param name="params">Parameters.</param>
        /// <param name="parameters">Additional parameters.</param>
        /// <param name="badImage">Whether the image or something is bad.</param>
        /// <returns>Lib open result. Hopefully 0.</returns>
        public int Init(ShaferSecurityParams @params, ShaferPassiveParams parameters, out bool badImage)
        {
            // Unpacks the security parameters into the overload below. Passing null for either
            // argument throws a NullReferenceException before any native call.
            return Init(@params.CustomerID, @params.ProductID,
                @params.XAuth, @params.YAuth, @params.ZAuth, parameters, out badImage);
        }

        /// <summary>
        /// This function starts up the license checker.
        /// </summary>
        /// <param name="customerId">Customer ID.</param>
        /// <param name="productId">Product ID.</param>
        /// <param name="x">AAA X value.</param>
        /// <param name="y">AAA Y value.</param>
        /// <param name="z">AAA Z value.</param>
        /// <param name="parameters">Additional parameters.</param>
        /// <param name="badImage">Whether the image or something is bad.</param>
        /// <returns>Lib open result. Hopefully 0.</returns>
        public int Init(int customerId, int productId, uint x, uint y, uint z, ShaferPassiveParams parameters,
            out bool badImage)
        {
            // The keys must match the element names the native library reads. "0" is a placeholder
            // for SecurityValue that Init replaces only when x, y and z are all nonzero. The ??
            // fallbacks apply only when null was set explicitly, since the record defaults are
            // non-null.
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {
                { "SecurityValue", 0.ToString() },
                { "LicenseCode", parameters.LicenseCode ?? string.Empty },
                { "LogLevel", ((int)parameters.LogLevel).ToString() },
                { "WorkGroup", parameters.WorkGroup ?? string.Empty },
                { "MaxLogSize", parameters.MaxLogSize.ToString() },
                { "LogQLen", parameters.LogQueueLength.ToString() },
                {
                    "WorkDir",
                    parameters.WorkDir
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welroza")
                },
            };
            // This dictionary is built fresh on every call, so writing SecurityValue into it has
            // no effect on the caller.
            return Init(customerId, productId, x, y, z, dictionary, out badImage);
        }

        /// <summary>
        /// This function starts up the license checker.
        /// </summary>
        /// <param name="customerId">Customer ID.</param>
        /// <param name="productId">Product ID.</param>
        /// <param name="x">AAA X value.</param>
        /// <param name="y">AAA Y value.</param>
        /// <param name="z">AAA Z value.</param>
        /// <param name="parameters">Additional parameters.</param>
        /// <param name="badImage">Whether the image or something is bad.</param>
        /// <returns>Lib open result. Hopefully 0.</returns>
        public int Init(int customerId, int productId, uint x, uint y, uint z, Dictionary<string, string> parameters,
            out bool badImage)
        {
            // The out parameter must be assigned on every path, including the early returns.
            badImage = false;
            // Stays 0 if PSLLibOpen throws, so the BadImageFormatException path returns 0.
            int num = 0;
            // The upper bound is exclusive, so the value is between 1 and 499 and never 0.
            uint securityValue = (uint)RandomNumberGenerator.GetInt32(1, 500);
            // With any factor at 0, no offset is computed and SecurityValue is left as the caller
            // supplied it.
            if (x != 0 && y != 0 && z != 0)
            {
                // The offset must come from the same securityValue that is written into the XML
                // below, so that both sides agree.
                securityOffset = Shafer.CalculateSecurityOffSet(securityValue, x, y, z);
                // InvariantCulture keeps the number free of culture-specific formatting. This
                // overwrites the caller's dictionary entry.
                parameters["SecurityValue"] = securityValue.ToString(CultureInfo.InvariantCulture);
            }

            // This must run after SecurityValue is set, otherwise the library would receive a
            // different value from the one used for the offset.
            string xmlParams = Shafer.ConstructXMLVariableTag(parameters, "PSLXMLParams");
            // PSLLibOpen is the first native call, so loader failures surface here.
            try
            {
                // The caller's settings reach the library only through this XML. PSLLibOpen must
                // succeed before any other native call.
                num = PSLLibOpen(xmlParams);
                // Only negative results stop here. A zero or positive result continues to
                // validation and is then replaced.
                if (num < 0)
                {
                    // Returned raw, without subtracting securityOffset.
                    return num;
                }
            }
            catch (BadImageFormatException)
            {
                // The runtime raises this when the native library cannot be loaded as a valid
                // image for the process, such as a library built for a different architecture.
                badImage = true;
                // num is still 0 here, so callers must check badImage, not just the return value.
                return num;
            }

            // The customer and product pair must match the library's configuration. This call
            // decides the result once the library has opened.
            num = PSLValidateLibrary(customerId, productId);
            // With an offset of 37, a native 0 comes back as -37, and 3011 comes back as 2974.
            return num - (int)securityOffset;
        }

        /// <summary>
        /// This function ends the license checker.
        /// </summary>
        public int ApplicationEndPSL()
        {
            // No offset is subtracted, so this returns the native code unchanged.
            return PSLLibClose();
        }

        /// <summary>
        /// The file path is only as valid as the native result. Check the adjusted return code
        /// before using it.
        /// </summary>
        public int GetFilePath(string extension, out string path)
        {
            // Native result minus securityOffset. A native 0 returns 0 only when the offset is 0.
            return PSLGetFilepath(extension, out path) - (int)securityOffset;
        }

        /// <summary>
        /// The ID comes from the native library and is not cached here.
        /// </summary>
        public int GetComputerId(out string computerId)
        {
            // Same offset rule as the other instance calls.
            return PSLGetComputerID(out computerId) - (int)securityOffset;
        }

        /// <summary>
        /// licenseStatus is a bit set, for example 8 | 16 | 32 = 56 for an activated, signed
        /// license on this computer. Test individual bits rather than comparing against a single
        /// value.
        /// </summary>
        public int GetLicenseStatus(out int licenseStatus)
        {
            // Only the return code is adjusted by the offset. The status bits come back unchanged.
            return PSLGetLicenseStatus(out licenseStatus) - (int)securityOffset;
        }

        /// <summary>
        /// licenseContainer may be null or empty to use the default container.
        /// </summary>
        public int ImportLicense(string licenseCode, out int licenseStatus, string licenseContainer)
        {
            // The status out value is not offset, only the return code is.
            return PSLImportLicense(licenseCode, out licenseStatus, licenseContainer) - (int)securityOffset;
        }

        /// <summary>
        /// featureStatus is 0 for off, 1 for disabled and 2 for enabled. It is meaningful only when
        /// the adjusted return code indicates success.
        /// </summary>
        public int GetFeatureStatus(string featureName, out int featureStatus)
        {
            // Same offset subtraction as the other instance calls.
            return PSLGetFeatureStatus(featureName, out featureStatus) - (int)securityOffset;
        }

        /// <summary>
        /// Gets information regarding the AA field.
        /// </summary>
        /// <param name="fieldName">The requested field name.</param>
        /// <param name="fieldValue">The field's value.</param>
        /// <returns>Result code; 0 should indicate sucess.</returns>
        public int GetAAFieldValue(string fieldName, out string fieldValue)
        {
            // The field value comes back as a string. Any parsing is left to the caller.
            return PSLGetUDFValue(fieldName, out fieldValue) - (int)securityOffset;
        }

        /// <summary>
        /// maximum is the policy limit, and available is the number of processes still free under
        /// it.
        /// </summary>
        public int GetNumbAvailProc(out int maximum, out int available)
        {
            // Both out values pass through unchanged. Only the return code is offset.
            return PSLGetNumbAvailProc(out maximum, out available) - (int)securityOffset;
        }

        /// <summary>
        /// Static and therefore not tied to an instance offset. Pass the native error code here,
        /// not an offset-adjusted one.
        /// </summary>
        public static int GetErrorMessage(int errorCode, out string errorMessage)
        {
            // The message is marshaled as an ANSI string.
            return PSLGetErrorMsg(errorCode, out errorMessage);
        }

        /// <summary>
        /// Static, and the raw native code is returned without any offset.
        /// </summary>
        public static int GetLibVersion(out string version)
        {
            // The version string is marshaled as ANSI.
            return PSLGetVersion(out version);
        }
    }
}
