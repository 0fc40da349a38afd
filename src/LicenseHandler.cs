/*
 * Checks license keys with an HTTP endpoint and keeps the last accepted key in per-user storage.
 * ValidateAndSaveLicenseAsync checks a typed key and stores it on success.
 * ValidateStoredLicenseAsync reads the stored key through GetStoredLicense and checks it without
 * rewriting it. Both end in ValidateWithServerAsync, which admits one check at a time through a
 * semaphore. After any success it sets a session flag, and later calls then return true without
 * contacting the server until ClearLicense resets the flag. Storage errors while reading become a
 * null key, and so a failed check rather than an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace RhinoAiMCP
{
    /// <summary>
    /// License Key validation against the license server, plus local storage of
    /// the key (DPAPI-protected in the registry on Windows, an obfuscated file
    /// elsewhere). Timeouts, unreachable servers and server errors all count
    /// as "not validated".
    /// </summary>
    public static class LicenseHandler
    {
        /// <summary>
        /// The same bytes serve two purposes: DPAPI entropy for the registry value and the
        /// repeating XOR mask for the file. Changing them makes every previously stored key
        /// unreadable, and GetStoredLicense then returns null.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("RhinoAiMCP.License.v2");
        private const string ValidateUrl = "https://licensing.example/api/users/validate-token";

        public const string BuyUrl = "https://buy.stripe.com/PAYMENT_LINK_ID";

        private const string RegistryPath = @"Software\RhinoAiMCP";
        private const string RegistryValueName = "LicenseData";

        /// <summary>
        /// One client is shared by all checks. Its 10-second timeout surfaces as
        /// TaskCanceledException inside ValidateWithServerAsync.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// A single slot lets only one check post at a time. A second caller waits, then sees the
        /// session flag if the first check succeeded.
        /// </summary>
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Declared volatile because the flag is read outside the semaphore by
        /// ValidateStoredLicenseAsync and IsValidatedThisSession, and written both inside it and by
        /// ClearLicense.
        /// </summary>
        private static volatile bool _validatedThisSession;

        private static bool IsWindows
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows); }
        }

        public const string LicenseRequiredMessage =
            "RhinoAiMCP requires a valid lifetime license. Run the RhinoAiMCP command to " +
            "activate it, or purchase one at " + LicenseHandler.BuyUrl;

        public static bool IsValidatedThisSession
        {
            get { return _validatedThisSession; }
        }

        /// <summary>
        /// Set on each failing path and cleared when a server check starts. The dialog displays it
        /// after a rejection.
        /// </summary>
        public static string LastError { get; private set; }

        public static Task<bool> ValidateStoredLicenseAsync()
        {
            // Once this session has succeeded, storage and network are skipped entirely.
            if (_validatedThisSession) return Task.FromResult(true);

            string licenseKey = GetStoredLicense();
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                LastError = "No license found.";
                return Task.FromResult(false);
            }

            // The key came from storage, so it is checked without being written back.
            return ValidateWithServerAsync(licenseKey, saveOnSuccess: false);
        }

        public static Task<bool> ValidateAndSaveLicenseAsync(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                LastError = "License key is empty.";
                return Task.FromResult(false);
            }
            // Trimmed so surrounding whitespace is neither sent to the server nor stored.
            return ValidateWithServerAsync(licenseKey.Trim(), saveOnSuccess: true);
        }

        public static void ClearLicense()
        {
            // The flag is reset before deletion is attempted, so later checks go to the server
            // even if deletion fails. Deletion errors are swallowed.
            _validatedThisSession = false;
            try
            {
                if (IsWindows)
                {
                    // Removes the whole subkey, not just the value. Passing throwOnMissingSubKey
                    // as false makes a missing subkey a no-op.
                    Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, throwOnMissingSubKey: false);
                }
                else
                {
                    string path = MacLicensePath();
                    if (File.Exists(path)) File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        // Returns null both for "no license" and for unreadable storage.
        public static string GetStoredLicense()
        {
            // Bad base64 throws FormatException, and ciphertext that is corrupted or was made with
            // other entropy makes Unprotect throw. Both end in the catch and return null.
            try
            {
                if (!IsWindows)
                {
                    return ReadMacLicense();
                }

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                {
                    var encodedObj = key?.GetValue(RegistryValueName);
                    string encoded = encodedObj as string;
                    // A missing subkey makes key null. A missing or non-string value makes encoded
                    // null. An empty string is handled the same way.
                    if (string.IsNullOrEmpty(encoded)) return null;

                    byte[] cipherBytes = Convert.FromBase64String(encoded);
                    byte[] plainBytes = Dpapi.Unprotect(cipherBytes, Entropy);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<bool> ValidateWithServerAsync(string licenseKey, bool saveOnSuccess)
        {
            // The wait sits outside the try so that Release in finally only runs after a wait that
            // actually succeeded.
            await Gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // Re-checked inside the gate, so a caller queued behind a successful check returns
                // true without sending a second request.
                if (_validatedThisSession) return true;

                LastError = null;
                // The request body is a one-field JSON object, for example {"license_key":"ABC"}.
                var bodyObj = new { license_key = licenseKey };
                string json = JsonConvert.SerializeObject(bodyObj);

                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response =
                    await Http.PostAsync(ValidateUrl, content).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Statuses 400, 401, 403 and 404 count as a rejected key. Any other
                        // non-success status, such as 500 or 503, is reported as a server problem.
                        // Neither case stores the key or sets the flag.
                        if (response.StatusCode == HttpStatusCode.Unauthorized ||
                            response.StatusCode == HttpStatusCode.Forbidden ||
                            response.StatusCode == HttpStatusCode.NotFound ||
                            response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            LastError = "Invalid license.";
                        }
                        else
                        {
                            LastError = "License server error. Please try again later.";
                        }
                        return false;
                    }

                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    LicenseResponse licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(body);

                    // A 2xx reply still fails unless its JSON has success set to true. An empty
                    // body deserialises to null, and a missing field defaults to false.
                    if (licenseResponse == null || !licenseResponse.Success)
                    {
                        LastError = "Invalid license key.";
                        return false;
                    }
                }

                // The key is saved before the flag is set. If SaveLicense throws, the general
                // catch reports the error and the session stays unvalidated.
                if (saveOnSuccess) SaveLicense(licenseKey);
                _validatedThisSession = true;
                return true;
            }
            catch (TaskCanceledException)
            {
                LastError = "License check timed out. Please try again.";
                return false;
            }
            catch (HttpRequestException ex)
            {
                LastError = "Could not reach the license server: " + ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                LastError = "License check failed: " + ex.Message;
                return false;
            }
            finally
            {
                Gate.Release();
            }
        }

        /// <summary>
        /// Writes the key as UTF-8, DPAPI ciphertext and then base64, in that order, creating the
        /// subkey if needed. GetStoredLicense undoes the steps in reverse. Exceptions propagate to
        /// ValidateWithServerAsync.
        /// </summary>
        private static void SaveLicense(string licenseKey)
        {
            if (!IsWindows)
            {
                SaveMacLicense(licenseKey);
                return;
            }

            byte[] plain = Encoding.UTF8.GetBytes(licenseKey);
            byte[] cipher = Dpapi.Protect(plain, Entropy);
            string encoded = Convert.ToBase64String(cipher);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key.SetValue(RegistryValueName, encoded, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The same path is used on every platform that is not Windows: a license.dat file in a
        /// .rhinoaimcp folder under the user profile.
        /// </summary>
        private static string MacLicensePath()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(home, ".rhinoaimcp", "license.dat");
        }

        private static void SaveMacLicense(string licenseKey)
        {
            string path = MacLicensePath();
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Xor(Encoding.UTF8.GetBytes(licenseKey), toBase64: true));
        }

        private static string ReadMacLicense()
        {
            string path = MacLicensePath();
            if (!File.Exists(path)) return null;
            string encoded = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(encoded)) return null;
            // Reverses SaveMacLicense in three steps. First it decodes the file's base64. Then it
            // XORs with the same mask, which restores the original bytes, returned by Xor as
            // base64. Finally it decodes that base64 and reads the result as UTF-8.
            return Encoding.UTF8.GetString(Convert.FromBase64String(Xor(Convert.FromBase64String(encoded), toBase64: false)));
        }

        /// <summary>
        /// Byte i is XORed with Entropy[i % Entropy.Length], so the mask repeats once the data is
        /// longer than the mask, and applying it twice restores the input. The result is returned
        /// as base64 text.
        /// </summary>
        private static string Xor(byte[] data, bool toBase64)
        {
            var output = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                output[i] = (byte)(data[i] ^ Entropy[i % Entropy.Length]);
            }
            return Convert.ToBase64String(output);
        }

        // Only the `success` field of the server's reply is used.
        private class LicenseResponse
        {
            /// <summary>
            /// A reply without this field deserialises with Success false.
            /// </summary>
            [JsonProperty("success")]
            public bool Success { get; set; }
        }
    }
}
