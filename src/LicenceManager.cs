/*
 * Keeps an activated licence in PlayerPrefs and rechecks it against a server when the scene
 * starts. Each stored value is DES-encrypted with fixed key and IV strings and written as
 * dash-separated hex; reading reverses this through stringToByte and decryptString. A check with a
 * password first asks the server for bcrypt parameters and a salt, builds the hash and then sends
 * the licence check; a check with a stored hash skips the salt step. Both run their network calls
 * on a new thread and deliver results through ThreadDispatch. displayUserLicenceInterfaceAsync
 * picks which container is shown and sets BuildConfig.Free_maximumShapes.
 */
using DevOne.Security.Cryptography.BCrypt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Threading;
using System.Globalization;

public class LicenceManager : SingletonUI<LicenceManager>
{
    /// <summary>
    /// These are the PlayerPrefs key names for the five stored values. saveLicenceActive,
    /// resetLicenceActive and displayUserLicenceInterfaceAsync must use the same keys.
    /// </summary>
    private static string emailKey = "Jh!3ePm0";
    private static string hashKey = "lkD9%1zS";
    private static string licenceKey = "1zFnW0$@";
    private static string dateKey = "An7!2yeG";
    private static string remainingKey = "Andj!37z";

    /// <summary>
    /// The UTF-8 bytes of these strings are the DES key and IV. DES needs exactly 8 bytes for each,
    /// so a replacement must encode to 8 bytes or both encrypting and decrypting will fail.
    /// </summary>
    private static string publickey = "CHANGEME";
    private static string privatekey = "CHANGEIV";

    public GameObject container_upgradeToPro;
    public GameObject container_proDescription;
    public Button b_upgradeToPro;
    public Text txt_proDescription;

    void Start()
    {
        b_upgradeToPro.onClick.AddListener(() =>
        {
            AlertUpgradeToProInfo.instance.show();
        });

        // The first licence display is put off until the end of the current frame instead of
        // running inside Start.
        StartCoroutine(lateStart());
    }
    
    private IEnumerator lateStart()
    {
        yield return new WaitForEndOfFrame();

        displayUserLicenceInterfaceAsync();
    }

    /// <summary>
    /// Stored data is checked in a set order. Missing values reset the licence and show the upgrade
    /// button. With no connection the Pro limit is granted from stored data alone. A date that
    /// cannot be parsed resets the licence. Otherwise the server confirms the stored hash, and the
    /// callbacks update the UI.
    /// </summary>
    public void displayUserLicenceInterfaceAsync(bool recheckLicence = false)
    {
        bool isInternetconnexion = true;
        // With no connection the description container shows the connection message, and the flag
        // is used further down.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            txt_proDescription.text = "Checking licence : Please check your internet connexion";
            container_upgradeToPro.SetActive(false);
            container_proDescription.SetActive(true);
            isInternetconnexion = false;
        }

        String cryptedEmail = PlayerPrefs.GetString(emailKey);
        String cryptedHash = PlayerPrefs.GetString(hashKey);
        String cryptedLicence = PlayerPrefs.GetString(licenceKey);
        String cryptedDate = PlayerPrefs.GetString(dateKey);
        String cryptedRemaining = PlayerPrefs.GetString(remainingKey);

        // PlayerPrefs.GetString returns an empty string for a missing key, so a licence that was
        // never saved or was reset lands here.
        if (string.IsNullOrEmpty(cryptedEmail) || string.IsNullOrEmpty(cryptedHash) || string.IsNullOrEmpty(cryptedLicence) || string.IsNullOrEmpty(cryptedRemaining) || string.IsNullOrEmpty(cryptedDate))
        {
            resetLicenceActive();

            container_upgradeToPro.SetActive(true);
            container_proDescription.SetActive(false);

            return;
        }

        // Offline with stored values, shapes are unlimited without a server check, and the
        // connection message stays on screen.
        if (isInternetconnexion == false)
        {
            BuildConfig.Free_maximumShapes = Int32.MaxValue;
            return;
        }

        // Bad hex or bad ciphertext throws from stringToByte or decryptString, and nothing here
        // catches it.
        String plainEmail = decryptString(stringToByte(cryptedEmail));
        String plainHash = decryptString(stringToByte(cryptedHash));
        String plainLicence = decryptString(stringToByte(cryptedLicence));

        String savedDate = decryptString(stringToByte(cryptedDate));
        String savedRemaining = decryptString(stringToByte(cryptedRemaining));

        String mac = SystemInfo.deviceUniqueIdentifier;

        DateTime result;
        // The format matches the one in saveLicenceActive. Because the date saved is
        // DateTime.Today, the time part is always 00:00:00.
        if (DateTime.TryParseExact(savedDate, "dd'/'MM'/'yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) == false)
        {
            resetLicenceActive();
            AlertGenerator.instance.Generate("Licence", "Error on checking licence", AlertGenerator.AlertType.WANRING);

            container_upgradeToPro.SetActive(true);
            container_proDescription.SetActive(false);
            return;
        }

        // Both dates fall at midnight, so TotalDays is a whole number of days since the last save.
        TimeSpan timeSpend = DateTime.Today - result;

        long remainingDaysLong = Int64.Parse(savedRemaining);
        // Example: a value of "30" saved 10 days ago shows 30 − 10 = 20 days. Int64.Parse throws
        // on a value that is not a number.
        int remaingDays = (int)remainingDaysLong - (int)timeSpend.TotalDays;
        
        // On success the licence is saved again with the server's new remaining count, which also
        // resets the stored date to today. The text still shows the count derived from the old
        // stored values.
        checkLicenceAsyncWithHash(plainEmail, plainHash, plainLicence, mac,
        (error) =>
        {
            resetLicenceActive();
            AlertGenerator.instance.Generate("Licence", error, AlertGenerator.AlertType.WANRING);

            container_upgradeToPro.SetActive(true);
            container_proDescription.SetActive(false);
        },
        (userNameOverride) =>
        {
            resetLicenceActive();
            AlertGenerator.instance.Generate("Licence", "Licence now user by : " + userNameOverride, AlertGenerator.AlertType.WANRING);

            container_upgradeToPro.SetActive(true);
            container_proDescription.SetActive(false);
        },
        (out_hash, out_remaining) =>
        {
            // success
            BuildConfig.Free_maximumShapes = Int32.MaxValue;
            txt_proDescription.text = "Licence activated ( " + plainEmail + " ) " + remaingDays + " days remaining";

            container_upgradeToPro.SetActive(false);
            container_proDescription.SetActive(true);

            saveLicenceActive(plainEmail, plainHash, plainLicence, out_remaining);
        });
    }

    /// <summary>
    /// DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding. On any exception the
    /// method logs it and returns an empty array, which byteToString turns into an empty string,
    /// and the display path treats that as no licence.
    /// </summary>
    private byte[] encryptString(string plain)
    {
        try
        {
            byte[] encrypted = new byte[0];
            byte[] IV = new byte[0];

            IV = ASCIIEncoding.UTF8.GetBytes(privatekey);

            byte[] key = new byte[0];
            key = ASCIIEncoding.UTF8.GetBytes(publickey);

            byte[] plainValue = ASCIIEncoding.UTF8.GetBytes(plain);


            using (DESCryptoServiceProvider dESCrypto = new DESCryptoServiceProvider())
            {
                //Memory stream
                MemoryStream memoryStream = new System.IO.MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, dESCrypto.CreateEncryptor(key, IV), CryptoStreamMode.Write);

                cryptoStream.Write(plainValue, 0, plainValue.Length);
                cryptoStream.FlushFinalBlock();

                encrypted = memoryStream.ToArray();
            }

            return encrypted;
        }
        catch (System.Exception e)
        {
            Debug.Log("Exception : " + e);
            return new byte[0];
        }
    }

    /// <summary>
    /// This uses the same key, IV and defaults as encryptString. A bad ciphertext or bad padding
    /// throws from FlushFinalBlock, and the new exception keeps the message and the inner exception
    /// of the one caught.
    /// </summary>
    private string decryptString(byte[] cipher)
    {
        try
        {
            string plain = "";

            byte[] IV = new byte[0];
            IV = ASCIIEncoding.UTF8.GetBytes(privatekey);

            byte[] key = new byte[0];
            key = ASCIIEncoding.UTF8.GetBytes(publickey);

            MemoryStream memoryStream = null;
            using (DESCryptoServiceProvider dESCrypto = new DESCryptoServiceProvider())
            {
                memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, dESCrypto.CreateDecryptor(key, IV), CryptoStreamMode.Write);

                cryptoStream.Write(cipher, 0, cipher.Length);
                cryptoStream.FlushFinalBlock();

                plain = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
            }

            return plain;
        }
        catch (Exception e)
        {            
            throw new Exception(e.Message, e.InnerException);
        }
    }

    /// <summary>
    /// BitConverter.ToString writes bytes as upper-case hex pairs joined by dashes, for example
    /// {0x0A, 0xFF} becomes "0A-FF".
    /// </summary>
    private string byteToString(byte[] intput)
    {
        return BitConverter.ToString(intput);
    }

    /// <summary>
    /// This reverses byteToString: "0A-FF" splits into "0A" and "FF", which parse in base 16 to
    /// {0x0A, 0xFF}.
    /// </summary>
    private byte[] stringToByte(string input)
    {
        String[] arrBytes = input.Split('-');
        byte[] bytes = new byte[arrBytes.Length];

        //here we convert every single hex number to byte individually
        for (int i = 0; i < arrBytes.Length; i++)
            bytes[i] = Convert.ToByte(arrBytes[i], 16);

        return bytes;
    }

    /// <summary>
    /// The saved date is always today at midnight, so each save restarts the day count that
    /// displayUserLicenceInterfaceAsync subtracts from remainig.
    /// </summary>
    public void saveLicenceActive(String email, String hash, String licence, String remainig)
    {
        PlayerPrefs.SetString(emailKey, byteToString(encryptString(email)));
        PlayerPrefs.SetString(hashKey, byteToString(encryptString(hash)));
        PlayerPrefs.SetString(licenceKey, byteToString(encryptString(licence)));
        PlayerPrefs.SetString(dateKey, byteToString(encryptString(DateTime.Today.ToString("dd'/'MM'/'yyyy HH:mm:ss"))));
        PlayerPrefs.SetString(remainingKey, byteToString(encryptString(remainig)));
    }

    /// <summary>
    /// Values are set to empty strings rather than deleted, which the IsNullOrEmpty checks treat
    /// the same as missing.
    /// </summary>
    public void resetLicenceActive()
    {
        PlayerPrefs.SetString(emailKey, "");
        PlayerPrefs.SetString(hashKey, "");
        PlayerPrefs.SetString(licenceKey, "");
        PlayerPrefs.SetString(dateKey, "");
        PlayerPrefs.SetString(remainingKey, "");
    }

    /// <summary>
    /// Posts the credentials as a form to BuildConfig.api and expects JSON with "code" and
    /// "message". A "success" reply reports the remaining count as a string. An "override" reply
    /// has its message, the current user, prefixed with "override " so callers can tell it apart.
    /// Any other code passes the message on as an error. Because the method is async void,
    /// exceptions are not passed back to the caller.
    /// </summary>
    async private void SendCheckLicence(String email, String password, String licenceKey, String mac, bool force, Action<bool, String> callback)
    {
        Debug.Log("[CHECK LICENCE]");

        var formContent = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("email", email),
            new KeyValuePair<string, string>("hash", password),
            new KeyValuePair<string, string>("licence", licenceKey),
            new KeyValuePair<string, string>("mac", mac),
            new KeyValuePair<string, string>("force", force == true ? "true" : "false")
        });


        HttpClient httpClient = new HttpClient();
        var response = await httpClient.PostAsync(BuildConfig.api, formContent);

        String body = await response.Content.ReadAsStringAsync();
        Debug.Log("response : " + body);

        Dictionary<string, object> ret = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);

        object messageBody = ret["message"];

        if ((String)ret["code"] == "success")
        {
            Debug.Log("success ?");

            Dictionary<string, object> retMessage = JObject.FromObject(messageBody).ToObject<Dictionary<string, object>>();
            Debug.Log(retMessage["remaining"].GetType());
            // These lookups throw if the server leaves out email, licencekey or renew, or sends
            // any of them as something other than a string.
            _ = (String)retMessage["email"];
            _ = (String)retMessage["licencekey"];
            // Json.NET stores JSON integers as Int64 when the target type is object, so this
            // unboxing cast works only for an integer "remaining".
            long remaining = (long)retMessage["remaining"];
            _ = (String)retMessage["renew"];

            callback.Invoke(true, remaining.ToString());
        }
        else
        {
            if((String)ret["code"] == "override")
            {
                String message = "override " + (String)ret["message"];
                callback.Invoke(false, message);
            }
            else
            {
                String message = (String)ret["message"];
                callback.Invoke(false, message);
            }            
        }
    }

    /// <summary>
    /// Sends the email as "require_salt". A success reply carries algo, work and salt strings, and
    /// a bcrypt hash built from them is passed to the callback. Any other code passes the server
    /// message on as an error.
    /// </summary>
    async private void sendAskSalt(String email, String password, Action<bool, String> callback)
    {
        Debug.Log("[ASK SALT]");
        Debug.Log("email : " + email);

        var formContent = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("require_salt", email)
        });


        HttpClient httpClient = new HttpClient();
        var response = await httpClient.PostAsync(BuildConfig.api, formContent);

        String body = await response.Content.ReadAsStringAsync();
        Debug.Log("response : " + body);

        Dictionary<string, object> ret = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);

        String message = (String)ret["code"];
        Debug.Log("code : " + message);

        object messageBody = ret["message"];

        if (message == "success")
        {
            Dictionary<string, object> retMessage = JObject.FromObject(messageBody).ToObject<Dictionary<string, object>>();
            String algo = (String)retMessage["algo"];
            String work = (String)retMessage["work"];
            String salt = (String)retMessage["salt"];

            Debug.Log("algo : " + algo);
            Debug.Log("work : " + work);
            Debug.Log("salt : " + salt);

            try
            {
                // je creer le hash avec le salt
                var checkHash = BCryptHelper.HashPassword(password, "$2a" + work + salt);

                String hashHeader = checkHash.Substring(0, 3);

                String hashWork = checkHash.Substring(3, 3);

                String hashSalt = checkHash.Substring(6, 23);

                String hashResult = checkHash.Substring(29, checkHash.Length - 29);

                String finalHash = algo + work + salt + hashResult;

                // maintenant que j'ai le hash finale(ceux qui est sur le serveur), je fais la requete de license

                callback.Invoke(true, finalHash);
            }
            catch (Exception e)
            {
                Debug.Log("Exception : " + e);
            }
        }
        else
        {
            Debug.Log("error message : " + (String)ret["message"]);

            String error = (String)ret["message"];
            callback.Invoke(false, error);
        }
    }

    /// <summary>
    /// Missing fields are reported through callback_Error at once on the calling thread. Otherwise
    /// a new thread asks for the salt and then checks the licence. Every outcome is queued on
    /// ThreadDispatch before any callback runs. A salt failure reaches callback_Error as the server
    /// message.
    /// </summary>
    public void checkLicenceAsyncWithPassword(String email, String password, String licence, String mac,
        Action<String> callback_Error,
        Action<String> callback_Override,
        Action<String, String> callback_Success,
        bool force = false)
    {
        if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(licence))
        {
            callback_Error.Invoke("Please check your information");
            return;
        }

        Thread thread1 = new System.Threading.Thread((ThreadStart)(() =>
        {
            LicenceManager.instance.sendAskSalt(email, password, (saltSuccess, hash) =>
            {
                if (saltSuccess)
                {
                    SendCheckLicence(email, hash, licence, mac, force, (checkSuccess, message) =>
                    {
                        if (checkSuccess)
                        {
                            // Valid
                            ThreadDispatch.Instance().Enqueue(() =>
                            {
                                callback_Success.Invoke(hash, message);
                            });
                        }
                        else
                        {
                            // Override replies carry the "override " prefix added by
                            // SendCheckLicence, which is removed so the callback gets only the
                            // user name.
                            if (message.Contains("override"))
                            {
                                // Override
                                ThreadDispatch.Instance().Enqueue(() =>
                                {
                                    String userOveride = message.Replace("override ", "");
                                    callback_Override.Invoke(userOveride);
                                });
                            }
                            else
                            {
                                // Error
                                ThreadDispatch.Instance().Enqueue(() =>
                                {
                                    callback_Error.Invoke(message);
                                });
                            }
                        }
                    });
                }
                else
                {
                    // Error
                    ThreadDispatch.Instance().Enqueue(() =>
                    {
                        callback_Error.Invoke(hash);
                    });
                }
            });
        }));
        thread1.Start();

    }

    /// <summary>
    /// Same flow as checkLicenceAsyncWithPassword without the salt request. hash must already be
    /// the final server-side hash saved by saveLicenceActive.
    /// </summary>
    public void checkLicenceAsyncWithHash(String email, String hash, String licence, String mac,
        Action<String> callback_Error,
        Action<String> callback_Override,
        Action<String, String> callback_Success,
        bool force = false)
    {
        if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(hash) || string.IsNullOrEmpty(licence))
        {
            callback_Error.Invoke("Please check your information");
            return;
        }

        Thread thread1 = new System.Threading.Thread((ThreadStart)(() =>
        {
            SendCheckLicence(email, hash, licence, mac, force, (checkSuccess, message) =>
            {
                if (checkSuccess)
                {
                    // Valid
                    ThreadDispatch.Instance().Enqueue(() =>
                    {
                        callback_Success.Invoke(hash, message);
                    });
                }
                else
                {
                    if (message.Contains("override"))
                    {
                        // Override
                        ThreadDispatch.Instance().Enqueue(() =>
                        {
                            String userOveride = message.Replace("override ", "");
                            callback_Override.Invoke(userOveride);
                        });
                    }
                    else
                    {
                        // Error
                        ThreadDispatch.Instance().Enqueue(() =>
                        {
                            callback_Error.Invoke(message);
                        });
                    }
                }
            });
        }));

        thread1.Start();
    }
}
