/*
 * Holds one process-wide set of login, server and proxy settings, loaded from a
 * carriage-return-separated profile file when the single shared instance is created. Reading the
 * profile fills the settings through SetUserInfo and then produces an access code, which is cached
 * in the current user's registry and reused for the rest of the day. Writing the profile saves the
 * file, copies the user code and password into the registry if its key exists, and reads the file
 * back so the in-memory state matches it. The settings feed web-service authentication tokens and
 * an optional proxy with credentials.
 */
using System;
using System.Data;
using System.Net;
using System.IO;
using System.Security.Cryptography;
namespace DALNORIA.Vantage.AddIn
{
	public sealed class VantageUser
	{		
		/// <summary>
		/// WriteUserProfile's WriteLine adds "\r\n" after the trailing delimiter, so a saved
		/// eight-field profile splits into ten parts, the last two being "" and "\n".
		/// </summary>
		private const char delimiter = '\r';
		private string userId;
		private string password;
		private string accessCode;
		private string webServer;
		private string backupWebServer;
		private bool useSSL;

		private string proxyServer;
		private string proxyUser;
		private string proxyPwd;
		
		private string userName;
		private string companyName;
		private string userProfFileName = XL.ApplicationDataPath + "UserProfile.txt";

		private bool validUser;
		private bool initialUser;
		private bool validProxyUser;

		/// <summary>
		/// The only instance; its constructor reads the profile, so the file is loaded on first use
		/// of the class.
		/// </summary>
		public static readonly VantageUser UserDetails = new VantageUser();

		private VantageUser()
		{
			initialUser = false;
			validUser = false;
			validProxyUser = false;
			// ReadUserProfile sets these flags again from its outcome, so the assignments above
			// act only as defaults.
			ReadUserProfile();
		}
		public string UserId
		{
			get { return userId; }
			set { userId = value; }
		}
		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		public string AccessCode
		{
			get { return accessCode; }
			set { accessCode = value; }
		}
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		public string CompanyName
		{
			get { return companyName; }
			set { companyName = value; }
		}
		public string ProxyUser
		{
			get { return proxyUser; }
			set { proxyUser = value; }
		}
		public string ProxyPassword
		{
			get { return proxyPwd; }
			set { proxyPwd = value; }
		}
		public string ProxyServer
		{
			get { return proxyServer; }
			set { proxyServer = value; }
		}
		public string WebServer
		{
			get { return webServer; }
			set { webServer = value; }
		}
		public string BackupWebServer
		{
			get { return backupWebServer; }
			set { backupWebServer = value; }
		}
		public bool UseSSL
		{
			get { return useSSL; }
			set { useSSL = value; }
		}
		public bool ValidUser
		{
			get { return validUser; }
			set { validUser = value; }
		}
		public bool InitialUser
		{
			get { return initialUser; }
			set { initialUser = value; }
		}
		public bool ValidProxyUser
		{
			get { return validProxyUser; }
			set { validProxyUser = value; }
		}
		public string UserInfo
		{
			set
			{
				// "u1|c1|x" gives user name "u1" and company "c1" and ignores "x"; "u1" alone
				// leaves the company empty.
				string[] userInfo = value.Split('|');
				if (userInfo.Length > 0)
				{
					userName = userInfo[0];
					companyName = userInfo.Length > 1 ? userInfo[1] : "";
				}
			}
		}
		public string UserProfileFileName
		{
			get { return userProfFileName; }
		}
		/// <summary>
		/// Generates the Access Code
		/// The AccessCode is important its used to maintain the authentication session
		/// A new access code is generated when none is stored or the stored one is not from today.
		/// The access code is made of the day of the year, the time, a random number and the UserId.
		/// </summary>
		public void GenerateAccessCode()
		{
			//The below steps take care the new access code generation
			//and store it in the registry.
			string regPath = @"SOFTWARE\ixletec\Ixletec\DalnoriaSec";
			string userIdKey = "UserCode";
			string passwordKey = "PassWord";
			string accessCodeKey = "AccessCode";
			Microsoft.Win32.RegistryKey BaseKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath);
			accessCode = "";

			if (BaseKey != null)
			{
				string result = BaseKey.GetValue(accessCodeKey).ToString();
				result = result.Trim();
				if (result != "") accessCode = result;
				BaseKey.Close();
			}

			//If Access code is null or AccessCode is not generated today
			DateTime date = DateTime.Now;
			
			// Pads the day of year to three digits, e.g. day 36 becomes "036", so it always fills
			// the code's first three characters.
			string dayOfYear = date.DayOfYear.ToString();
			while (dayOfYear.Length <3) dayOfYear = "0" + dayOfYear;
			int value;
			// A stored code is reused only when its first three characters match today's
			// day-of-year string; otherwise a new one is built.
			if (accessCode == "" || (accessCode != "" && (accessCode.Length < dayOfYear.Length || accessCode.Substring(0,dayOfYear.Length) != dayOfYear)))
			{
				byte[] randomBytes = new byte[4];
				using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) rng.GetBytes(randomBytes);
				// Modulo 100 plus one gives a number from 1 to 100, so the random part is one to
				// three digits long.
				value = (int)(BitConverter.ToUInt32(randomBytes, 0) % 100) + 1;
				// "hh" is the 12-hour clock; the code reads day of year, year, hour, minute,
				// second, random number, then the user id.
				accessCode = dayOfYear + date.ToString("yyyyhhmmss") + value.ToString(); // The Day + Time + Random number
				accessCode = accessCode + userId;

				// CreateSubKey opens or creates the key, and the new code is stored with the user
				// code and password so later calls the same day reuse it.
				BaseKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath);
				BaseKey.SetValue(userIdKey, userId);
				BaseKey.SetValue(passwordKey, password);
				BaseKey.SetValue(accessCodeKey, accessCode);
				BaseKey.Close();
				
			}
		}
		public System.Net.IWebProxy GetUserProxy()
		{
			System.Net.IWebProxy webProxy = null;
			// An empty value or a lone ":" means no proxy; the true argument bypasses the proxy
			// for local addresses.
			if ((proxyServer != null) && (proxyServer != "") && (proxyServer != ":"))
			{
				webProxy = new WebProxy(proxyServer, true);
			}
			if ((proxyUser != null)&&(proxyUser != ""))
			{
				// With a proxy user but no proxy server, the credentials go on the default system
				// proxy instead.
				if (webProxy == null) webProxy = WebRequest.DefaultWebProxy;
				ICredentials credientals = GetUserCredentials();
				if ( credientals != null)
					webProxy.Credentials = credientals;
			}
			return webProxy;
		}

		public NetworkCredential GetUserCredentials()
		{
			if (proxyUser != "")
			{
				string strDomain = "";
				string strUserName = "";
			    int val;
				try
				{
					val = proxyUser.LastIndexOf("\\");
					if ((val != -1) && ((val + 1) < proxyUser.Length))
					{
						strDomain = proxyUser.Substring(0,val);
						strUserName = proxyUser.Substring(val + 1);
					}
				}
				catch
				{
					strUserName = "";
					strDomain = "";
				}
				NetworkCredential creds = null;
				if ((strUserName != "")&&(strDomain != ""))
				{
					creds = new NetworkCredential(strUserName, proxyPwd, strDomain);
				}
				else
				{
					creds = new NetworkCredential(proxyUser, proxyPwd);
				}
				return creds;
			}
			else
				return null;
		}

		public DALNORIA.Vantage.AddIn.WS.AuthenticationToken GetNewAuthenticationToken()
		{
			// Copies the current user code, password and access code into a must-understand token,
			// so GenerateAccessCode should already have run, as ReadUserProfile ensures.
			DALNORIA.Vantage.AddIn.WS.AuthenticationToken authToken = new DALNORIA.Vantage.AddIn.WS.AuthenticationToken();
			authToken.MustUnderstand = true;
			authToken.UserCode = UserId;
			authToken.Password = Password;
			authToken.AccessCode = AccessCode;
			authToken.ProductVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return authToken;
		}
		/// <summary>
		/// Uppercases the input, shifts each character up by a number from 1 to 10 and appends
		/// pwMask[value] as a marker. Because pwMask repeats 'A', pwMask[n] has code 64 + n, so
		/// with shift 3 the input "ab" becomes "DE" plus 'C', giving "DEC".
		/// </summary>
		public string EncryptPassword(string pwInput)
		{
			string pwMask = "AABCDEFGHIJKLMNOP";
			pwInput = pwInput.ToUpper();
			char[] pwOut = new char[60];

			DateTime date = new DateTime(1970, 1, 1);
			TimeSpan time = DateTime.Now - date;
			// time.Seconds is only the seconds part of the elapsed span, so the seed ranges from 0
			// to 59.
			Random rnd = new Random(time.Seconds);
			int value = rnd.Next() % 10 + 1;
			int iIndex = 0;
			while (iIndex < pwInput.Length && pwInput[iIndex] > '\0')
			{
				pwOut[iIndex] = Convert.ToChar(Convert.ToInt32(pwInput[iIndex]) + value);
				iIndex++;
			}
			pwOut[iIndex] = pwMask[value];
			String strPwd = new string(pwOut);
			strPwd = strPwd.TrimEnd('\0');
			return strPwd.Trim();
		}

		/// <summary>
		/// Recovers the shift as the last character's code minus 64 ('C' gives 3) and subtracts it
		/// from every other character, so "DEC" returns "AB"; an empty input makes the index -1 and
		/// throws.
		/// </summary>
		public string DecryptPassword(string pwEncrypted)
		{
			int iLength = pwEncrypted.Length;
			int chValue = pwEncrypted[iLength-1] - 64;
			char[] pwOut = new char[60];
			for (int iIndex = 0; iIndex < iLength-1 && pwEncrypted[iIndex] > '\0';iIndex++)
			{
				pwOut[iIndex] = Convert.ToChar(Convert.ToInt32(pwEncrypted[iIndex]) - chValue);
			}
			String pwout = new string(pwOut);

			pwout = pwout.TrimEnd('\0');
			return pwout.Trim();
		}

		public void SetUserInfo(string wndUser, string wndPwd, string wndWebServer,string wndbackupWebServer, string wndSSL, string wndProxyServer, string wndProxyUser, string wndProxyPassword)
		{
			UserId = wndUser.Trim();
			Password = wndPwd;
			WebServer = wndWebServer.Trim();
			// An empty backup server falls back to the primary server value as passed in.
			if (wndbackupWebServer == "")
			{
				BackupWebServer = wndWebServer;
			}
			else
				BackupWebServer = wndbackupWebServer;
			// Convert.ToBoolean accepts "True" or "False" in any letter case, as WriteUserProfile
			// writes them, and throws on anything else.
			UseSSL = Convert.ToBoolean(wndSSL);
			ProxyServer = wndProxyServer;
			ProxyUser = wndProxyUser;
			ProxyPassword = wndProxyPassword;
			ValidUser = true;
		}
   
		public bool ReadUserProfile()
		{
			try
			{
				string userInput = "";
				using(StreamReader streamReader = new StreamReader(UserProfileFileName))
				{
					userInput = streamReader.ReadToEnd();
				}
				string[] profileFields = userInput.Split(delimiter);
				// Indices 0 to 7 are user, password, web server, backup server, SSL, proxy server,
				// proxy user and proxy password, in WriteUserProfile's order. Any exception, such
				// as a missing file or a bad SSL field, goes to the catch and marks the user as
				// initial and not valid.
				if (profileFields.Length > 5)
				{
					SetUserInfo(profileFields[0], profileFields[1], profileFields[2],profileFields[3],profileFields[4],profileFields[5],profileFields[6], profileFields[7]);
					GenerateAccessCode();
				}
				// A file with too few fields still returns true here, leaving the settings
				// unchanged.
				initialUser = false;
				return true;
			}
			catch
			{
				initialUser = true;
				validUser = false;
				validProxyUser = false;
				return false;
			}
		}
		public void WriteUserProfile()
		{
			// The field order must match the indices ReadUserProfile reads.
			string userProfile = UserId + delimiter +
				Password + delimiter +
				WebServer + delimiter +
				BackupWebServer + delimiter +
				UseSSL.ToString() + delimiter +
				ProxyServer + delimiter +
				ProxyUser + delimiter +
				ProxyPassword + delimiter;
			WriteUserProfile(userProfile);
		}

		public void WriteUserProfile(string profile)
		{
			using (StreamWriter streamWriter = new StreamWriter(UserProfileFileName))
			{
				streamWriter.WriteLine(profile);
			}
			string[] profileFields = profile.Split(delimiter);
			if (profileFields.Length >= 2)
			{
				try
				{
					string regPath = @"Software\ixletec\Ixletec\DalnoriaSec";
					string userIdKey = "UserCode";
					string passwordKey = "PassWord";
					// Opened writable and updated only if the key already exists, as
					// GenerateAccessCode creates it; registry key names ignore case, so this is
					// the same key. Errors are swallowed and the file write stands.
					Microsoft.Win32.RegistryKey BaseKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath,true);
					if (BaseKey != null)
					{
						BaseKey.SetValue(userIdKey,profileFields[0]);
						string pwToStore = profileFields[1];
						BaseKey.SetValue(passwordKey,pwToStore);
						BaseKey.Close();
					}
				}
				catch
				{
				}
			}
			// Reloads from the file so the settings and access code reflect what was just saved.
			ReadUserProfile();
		}

	}
}
