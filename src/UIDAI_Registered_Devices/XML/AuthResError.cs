/*
 * Turns numeric authentication-response codes into readable messages. The constructor fills a
 * private dictionary with a fixed code-to-message table, once for each new instance. GetErrorInfo
 * then looks up a code in that table and returns a fixed "not found" message for any code that is
 * missing. The class follows the standard IDisposable pattern, but it holds no resources, so
 * disposing only sets a flag. GetErrorInfo never reads that flag and keeps answering after
 * Dispose.
 */
using System;
using System.Collections.Generic;

namespace UIDAI_Registered_Devices.XML
{
    class AuthResError : IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so that repeated Dispose calls run its body only once.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Keys are response codes and values are their messages. The table belongs to the instance
        /// and is rebuilt for every new object.
        /// </summary>
        Dictionary<int, string> Error = new Dictionary<int, string>();

        public AuthResError()
        {
            // Dictionary.Add throws on a duplicate key, and the empty catch below would then stop
            // the filling at that point, keeping only the entries added before it. Each code
            // listed here appears once, so every Add completes.
            try
            {
                // Code 0 is the success case, so GetErrorInfo(0) returns a success message rather
                // than an error text.
                Error.Add(0, "Authentication successful.");
                Error.Add(100, "'Pi' (basic) attributes of demographic data did not match");
                Error.Add(200, "'Pa' (address) attributes of demographic data did not match");
                Error.Add(300, "Biometric data did not match");
                Error.Add(310, "Duplicate fingers used");
                Error.Add(311, "Duplicate Irises used");
                Error.Add(312, "FMR and FIR cannot be used in same transaction");
                Error.Add(313, "Single FIR record contains more than one finger");
                Error.Add(314, "Number of FMR/FIR should not exceed 10");
                Error.Add(315, "Number of IIR should not exceed 2");
                Error.Add(400, "'OTP' validation failed");
                Error.Add(401, "'Tkn' validation failed");
                Error.Add(500, "Invalid Skeyencryption");
                Error.Add(501, "Invalid value for 'ci' attribute in 'Skey' element");
                Error.Add(502, "Invalid Pid Encryption");
                Error.Add(503, "Invalid HMac encryption");
                Error.Add(504, "Session key re-initiation) required due to expiry or key out of sync");
                Error.Add(505, "Synchronized Skey usage is not allowed");
                Error.Add(510, "Invalid Auth XML format");
                Error.Add(511, "Invalid PID XML format");
                Error.Add(520, "Invalid device");
                Error.Add(521, "Invalid Finger device (fdc in Meta element)");
                Error.Add(522, "Invalid Iris device (idc in Meta element)");
                Error.Add(530, "Invalid authenticator code");
                Error.Add(540, "Invalid Auth XML version");
                Error.Add(541, "Invalid PID XML version");
                Error.Add(542, "AUA not authorized for ASA.");
                Error.Add(543, "Sub-AUA not associated with 'AUA'");
                Error.Add(550, "Invalid 'Uses' element attributes");
                Error.Add(551, "Invalid “tid” value.");
                Error.Add(553, "Registered devices currently not supported. This feature is being implemented in a phased manner.");
                Error.Add(554, "Public devices are not allowed to be used.");
                Error.Add(555, "rdsId is invalid and not part of certification registry.");
                Error.Add(556, "rdsVer is invalid and not part of certification registry.");
                Error.Add(557, "dpId is invalid and not part of certification registry.");
                Error.Add(558, "Invalid 'Device Info Hash' (dih).");
                Error.Add(559, "Device Certificat has expired.");
                Error.Add(560, "DP Master Certificate has expired.");
                Error.Add(561, "Request expired ('Pid->ts' value is older than N hours where N is a configured threshold in authentication server)");
                Error.Add(562, "Timestamp value is future time (value specified 'Pid->ts' is ahead of authentication server time beyond acceptable threshold)");
                Error.Add(563, "Duplicate request (this error occurs when exactly same authentication request was re-sent by AUA)");
                Error.Add(564, "HMAC Validation failed");
                Error.Add(565, "License key has expired");
                Error.Add(566, "Invalid license key");
                Error.Add(567, "Invalid input (this error occurs when some unsupported characters were found in Indian language values, 'lname' or 'lav')");
                Error.Add(568, "Unsupported Language");
                Error.Add(569, "Digital signature verification failed (this means that authentication request XML was modified after it was signed)");
                Error.Add(570, "Invalid key info in digital signature (this means that certificate used for signing the authentication request is not valid – it is either expired, or does not belong to the AUA or is not created by a well-known Certification Authority)");
                Error.Add(571, "PIN Requires reset (this error will be returned if resident is using the default PIN which needs to be reset before usage)");
                Error.Add(572, "Invalid biometric position (This error is returned if biometric position value - 'pos' attribute in 'Bio' element - is not applicable for a given biometric type - 'type' attribute in 'Bio' element.)");
                Error.Add(573, "Pi usage not allowed as per license");
                Error.Add(574, "Pa usage not allowed as per license");
                Error.Add(575, "Pfa usage not allowed as per license");
                Error.Add(576, "FMR usage not allowed as per license");
                Error.Add(577, "FIR usage not allowed as per license");
                Error.Add(578, "IIR usage not allowed as per license");
                Error.Add(579, "OTP usage not allowed as per license");
                Error.Add(580, "PIN usage not allowed as per license");
                Error.Add(581, "Fuzzy matching usage not allowed as per license");
                Error.Add(582, "Local language usage not allowed as per license");
                Error.Add(584, "Invalid Pin code in Meta element");
                Error.Add(585, "Invalid Geo code in Meta element");
                Error.Add(710, "Missing 'Pi' data as specified in 'Uses'");
                Error.Add(720, "Missing 'Pa' data as specified in 'Uses'");
                Error.Add(721, "Missing 'Pfa' data as specified in 'Uses'");
                Error.Add(730, "Missing PIN data as specified in 'Uses'");
                Error.Add(740, "Missing OTP data as specified in 'Uses'");
                Error.Add(800, "Invalid biometric data");
                Error.Add(810, "Missing biometric data as specified in 'Uses'");
                Error.Add(811, "Missing biometric data in CIDR for the given Aadhaar number");
                Error.Add(812, "Resident has not done 'Best Finger Detection'. Application should initiate BFD application to help resident identify their best fingers. See Aadhaar Best Finger Detection API specification.");
                Error.Add(820, "Missing or empty value for 'bt' attribute in 'Uses' element");
                Error.Add(821, "Invalid value in the 'bt' attribute of 'Uses' element");
                Error.Add(901, "No authentication data found in the request (this corresponds to a scenario wherein none of the auth data – Demo, Pv, or Bios – is present)");
                Error.Add(902, "Invalid 'dob' value in the 'Pi' element (this corresponds to a scenarios wherein 'dob' attribute is not of the format 'YYYY' or 'YYYY-MM-DD', or the age of resident is not in valid range)");
                Error.Add(910, "Invalid 'mv' value in the 'Pi' element");
                Error.Add(911, "Invalid 'mv' value in the 'Pfa' element");
                Error.Add(912, "Invalid 'ms' value");
                Error.Add(913, "Both 'Pa' and 'Pfa' are present in the authentication request (Pa and Pfa are mutually exclusive)");
                // Several codes share the same text, so a lookup by any of them returns that one
                // message. Codes in the gaps, such as 933 or 937, are not in the table and get the
                // fallback text.
                Error.Add(930, "Technical error that are internal to authentication server");
                Error.Add(931, "Technical error that are internal to authentication server");
                Error.Add(932, "Technical error that are internal to authentication server");
                Error.Add(934, "Technical error that are internal to authentication server");
                Error.Add(935, "Technical error that are internal to authentication server");
                Error.Add(936, "Technical error that are internal to authentication server");
                Error.Add(938, "Technical error that are internal to authentication server");
                Error.Add(939, "Technical error that are internal to authentication server");
                Error.Add(940, "Unauthorized ASA channel");
                Error.Add(941, "Unspecified ASA channel");
                Error.Add(980, "Unsupported option");
                Error.Add(996, "Aadhaar Cancelled");
                Error.Add(997, "Aadhaar Suspended");
                Error.Add(998, "Invalid Aadhaar Number 0r Non Availability of Aadhaar data");
                Error.Add(999, "Unknown error");
            }
            catch (Exception)
            {
            }            
        }// Constructor
          
        /// <summary>
        /// Looks up a single code in the table and never returns null. For example, 300 gives
        /// "Biometric data did not match". 583 lies between the entries 582 and 584 but has no
        /// entry itself, so it gives "Error information not found."
        /// </summary>
        internal string GetErrorInfo(Int32 ErrorCode)
        {
            // Starts as null so that a missed lookup leaves a value the IsNullOrEmpty check can
            // detect.
            String ErrorInfo = null;
            try
            {
                // On a miss, TryGetValue sets ErrorInfo to null instead of throwing. The check
                // below is what turns that miss into the fallback message.
                Error.TryGetValue(ErrorCode, out ErrorInfo);
                // Also treats an empty stored message as missing, although every message in the
                // table has text.
                if (String.IsNullOrEmpty(ErrorInfo))
                {
                    ErrorInfo = "Error information not found.";
                }
            }
            catch (KeyNotFoundException)
            {
                // Gives the same fallback text as a normal miss, so callers see one message for
                // any unknown code.
                ErrorInfo = "Error information not found.";
            }
            return ErrorInfo;
        }// GetErrorInfo

        /// <summary>
        /// Public entry point of the dispose pattern. It runs the shared cleanup with disposing set
        /// to true, then tells the garbage collector that no finalization is needed for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            // Passing true marks the call as explicit, which allows managed cleanup in the
            // overridable method.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual so that a subclass can add its own cleanup. A true argument means the call came
        /// from Dispose. This class has no managed resources to release, so the method only records
        /// that disposal happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }             
                // Set after the cleanup branch so that any later call finds the flag and skips the
                // whole body.
                disposed = true;
            }
        }
    }
}
