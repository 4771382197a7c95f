/*
 * Keeps the login account of the running game in one static AccountData instance, exposed through
 * static properties, and stores it with Unity's PlayerPrefs. saveAccount writes the fields under
 * the constant key names at the end of the class, passing the password through Hash.desEncrypt,
 * and restoreAccount reads them back and reverses that step, so both must agree on key names and
 * on Hash.DES_KEY. isTokenValid judges the token by its presence and its expiry, which is measured
 * in Unix seconds from getUnixTimeStamp.
 */
using System;
using UnityEngine;

// -------------------------------------------------------------------------
///	ログインで使う情報を集約したクラス
// -------------------------------------------------------------------------
public class LoginAccount
{
    /// <summary>
    /// Plain holder for the account state; one instance is shared through the static accountData
    /// field, so every caller of the properties reads and writes the same values.
    /// </summary>
    public class AccountData
    {
        public string	userId;
        public string   username;
        public string   password;
        public string	token;
        /// <summary>
        /// Absolute expiry in Unix seconds, compared with getUnixTimeStamp; 0 means no known expiry
        /// and makes isTokenValid return false.
        /// </summary>
        public long		tokenExpireTime;
        /// <summary>
        /// Only held in memory: saveAccount and restoreAccount neither store nor load it.
        /// </summary>
        public int		tokenLifeTime;
    }

    // -------------------------------------------------------------------------
    // プロパティ(publicメソッド)
    // -------------------------------------------------------------------------
    private static AccountData accountData = new AccountData();

    public static string UserID
    {
        get { return accountData.userId; }
        set { accountData.userId = value; }
    }

    public static string UserName
    {
        get { return accountData.username; }
        set { accountData.username = value; }
    }

    public static string Password
    {
        get { return accountData.password; }
        set { accountData.password = value; }
    }

    public static string Token
    {
        get { return accountData.token; }
        set { accountData.token = value; }
    }

    public static long TokenExpireTime
    {
        get { return accountData.tokenExpireTime; }
        set { accountData.tokenExpireTime = value; }
    }

    public static int TokenLifeTime
    {
        get { return accountData.tokenLifeTime; }
        set { accountData.tokenLifeTime = value; }
    }

    // -------------------------------------------------------------------------
    ///	トークンの有効性を取得する
    // -------------------------------------------------------------------------
    public static bool isTokenValid()
    {
        // トークンかトークンの有効期限が存在しない
        if (accountData.token == null || accountData.tokenExpireTime == 0)
        {
            // A restored account with no saved token has token null and expiry 0, so it ends here.
            return false;
        }

        // トークンの有効期限切れ
        if (getUnixTimeStamp() >= accountData.tokenExpireTime)
        {
            // Expiry is exclusive: with tokenExpireTime 1000 the token is already invalid when the
            // clock reads 1000.
            return false;
        }

        return true;
    }

    // -------------------------------------------------------------------------
    // メソッド Public
    // -------------------------------------------------------------------------
	//Save Account and password to PlayerPrefs
    public static void saveAccount()
    {
        // The key arguments are the string constants at the end of the class, not the AccountData
        // fields, which this class always reaches through accountData.
        PlayerPrefs.SetString(userId, accountData.userId);
        PlayerPrefs.SetString(username, accountData.username);
        // Only the password is stored encrypted; restoreAccount must decrypt it with the same
        // Hash.DES_KEY.
        PlayerPrefs.SetString(password, Hash.desEncrypt(accountData.password,Hash.DES_KEY));
		
        PlayerPrefs.SetString(token, accountData.token);
        PlayerPrefs.SetString(tokenExpireTime, accountData.tokenExpireTime.ToString());
        PlayerPrefs.Save();
    }
	
	//restore Account and password from PlayerPrefs
    public static void restoreAccount()
    {
        // Missing keys fall back to empty strings, so userId and username are never null after a
        // restore.
        accountData.userId = PlayerPrefs.GetString(userId, string.Empty);
        accountData.username = PlayerPrefs.GetString(username, string.Empty);
        accountData.password = PlayerPrefs.GetString(password, string.Empty);
        // An empty stored password stays empty instead of being passed to the decryption.
        if(accountData.password.Length>0){
            accountData.password = Hash.desDecrypt(accountData.password,Hash.DES_KEY);
        }
		
        // Defaults to null rather than empty so that a missing token fails the null test in
        // isTokenValid.
        accountData.token = PlayerPrefs.GetString(token, null);
        // A missing key yields "0", meaning no expiry; a stored value that is not a whole number
        // makes long.Parse throw FormatException.
        accountData.tokenExpireTime = long.Parse(PlayerPrefs.GetString(tokenExpireTime, "0"));
    }

    // Unix時間を取得する
    public static long getUnixTimeStamp()
    {
        // Subtracts the Unix epoch from the current UTC time and casts TotalSeconds to long, which
        // drops the fraction, so 1.9 seconds becomes 1.
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }

    // -------------------------------------------------------------------------
    //	定数
    // -------------------------------------------------------------------------
    private const string userId = "userId";
    private const string username = "username";
    private const string password = "password";
    private const string token = "token";
    private const string tokenExpireTime = "tokenExpireTime";
}
