using System;
using System.Security.Cryptography;
using System.Text;
using D;
using Support;
using UnityEngine;

public class LicensePluginManager : PluginManager
{
	public enum LicenseStatus
	{
		Licensed = 0,
		NotLicensed = 1,
		Retry = 2
	}

	public enum LicenseError
	{
		InvalidPackageName = 0,
		UserIdMismatch = 1,
		NotMarketManaged = 2,
		InvalidPublicKey = 3,
		MissingPermission = 4,
		NotLicensed = 5
	}

	public class LicenseNotification
	{
		public bool Licensed;
	}

	protected class LicenseResponse
	{
		public int ResponseCode;

		public int Nonce;

		public string UserId;

		public string VersionCode;

		public long Timestamp;

		public string PackageName;

		public string ExtraData;
	}

	private const int LICENSED = 0;

	private const int NOT_LICENSED = 1;

	private const int LICENSED_OLD_KEY = 2;

	private const int ERROR_NOT_MARKET_MANAGED = 3;

	private const int ERROR_SERVER_FAILURE = 4;

	private const int ERROR_OVER_QUOTA = 5;

	private const int ERROR_CONTACTING_SERVER = 257;

	private const int ERROR_INVALID_PACKAGE_NAME = 258;

	private const int ERROR_NON_MATCHING_UID = 259;

	private const int MAX_LICENSE_RETRIES = 10;

	/// <summary>
	/// Same span as the literal 52.0 used in ApplyStatus and Initialize.
	/// </summary>
	private const int LICENSE_VALIDITY_HOURS = 52;

	private const string MAX_RETRIES_KEY = "licenseMaxRetries";

	private const string TIMESTAMP_KEY = "licenseTimestamp";

	private const double CALLBACK_TIMEOUT = 30.0;

	/// <summary>
	/// Sent with each check and required to come back in the signed reply, which ties a reply to
	/// the request that produced it.
	/// </summary>
	private int m_LicenseNonce;

	private bool m_LicenseCheckInProgress;

	private bool m_LicenseManagerInitialized;

	private string m_PackageName;

	private string m_PublicKeyBase64;

	private string m_VersionCode;

	private byte[] m_SaltBytes;

	private byte[] m_PublicKeyBytes;

	private LicenseStatus m_LastLicensingStatus;

	/// <summary>
	/// Time of the last Licensed outcome, saved under TIMESTAMP_KEY.
	/// </summary>
	private DateTime m_LicenseCheckTimestamp;

	/// <summary>
	/// Counts retries used since the last success. Licensed resets it to 0, NotLicensed sets it to
	/// MAX_LICENSE_RETRIES, and each tolerated Retry adds one; every change is saved under
	/// MAX_RETRIES_KEY.
	/// </summary>
	private int m_RetriesUsed;

	private RandomNumberGenerator m_Random;

	private PrefsObfuscator m_PrefsObfuscator;

	private CallbackTimer m_TimeoutChecker;

	protected override string GetPluginName()
	{
		return "LicenseForwarder";
	}

	public LicensePluginManager()
	{
		m_Random = RandomNumberGenerator.Create();
		m_TimeoutChecker = new CallbackTimer();
	}

	/// <summary>
	/// Messages are split on ';' with the kind first: "init;&lt;version code&gt;" or
	/// "data;&lt;response code&gt;;&lt;signed data&gt;;&lt;signature&gt;" or "error". Any other
	/// kind is ignored. Each handled kind cancels the pending timeout.
	/// </summary>
	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			ReturnParams = message.Split(';');
		}
		if (ReturnParams == null || ReturnParams.Length <= 0)
		{
			PlatformHelper.LogWarning(LogCat.PLUGINS, "empty callback");
			return;
		}
		switch (ReturnParams[0])
		{
		case "init":
			PlatformHelper.LogInfo(LogCat.PLUGINS, "got init callback, performing license check");
			m_TimeoutChecker.Reset();
			// The version code is kept so VerifyResponse can require the same value inside the
			// signed reply.
			m_VersionCode = ReturnParams[1];
			m_LicenseManagerInitialized = true;
			StartCheck(false);
			break;
		case "data":
		{
			m_LicenseCheckInProgress = false;
			m_TimeoutChecker.Reset();
			int responseCode;
			// An unparseable code leaves 0, which must then still pass signature verification.
			int.TryParse(ReturnParams[1], out responseCode);
			VerifyResponse(responseCode, ReturnParams[2], ReturnParams[3]);
			break;
		}
		case "error":
			m_LicenseCheckInProgress = false;
			m_TimeoutChecker.Reset();
			ApplyStatus(LicenseStatus.Retry);
			break;
		}
	}

	public override void FrameUpdate()
	{
		base.FrameUpdate();
		m_TimeoutChecker.Update();
	}

	/// <summary>
	/// Target of the 30-second timer. Only a check still in progress becomes a Retry, so a timeout
	/// while waiting for the init callback only logs.
	/// </summary>
	public new void HasResults()
	{
		PlatformHelper.LogInfo(LogCat.PLUGINS, "license check timeout");
		m_TimeoutChecker.Reset();
		if (m_LicenseCheckInProgress)
		{
			ApplyStatus(LicenseStatus.Retry);
		}
	}

	public void StartCheck(bool bIsInEditor)
	{
		if (bIsInEditor)
		{
			PlatformHelper.LogInfo(LogCat.PLUGINS, "application in editor mode, license check overridden");
			ApplyStatus(LicenseStatus.Licensed);
		}
		else if (m_LicenseManagerInitialized)
		{
			if (!m_LicenseCheckInProgress)
			{
				m_LicenseCheckInProgress = true;
				byte[] nonceBytes = new byte[4];
				m_Random.GetBytes(nonceBytes);
				// Masking the sign bit keeps the nonce between 0 and 2147483647, so its decimal
				// text never has a minus sign. For example, bytes that read as -5 become
				// 2147483643.
				m_LicenseNonce = BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
				// The timer is armed before the plugin call, so a reply that never comes still
				// ends in HasResults.
				m_TimeoutChecker.StartDelayedCall(HasResults, CALLBACK_TIMEOUT);
				CallPlugin("CheckLicense", m_LicenseNonce.ToString());
			}
			else
			{
				PlatformHelper.LogInfo(LogCat.PLUGINS, "License check in progress");
			}
		}
		else
		{
			PlatformHelper.LogError(LogCat.PLUGINS, "error, LicenseManager not yet initialized");
			ApplyStatus(LicenseStatus.Retry);
		}
	}

	protected void HandleResponse(string data)
	{
		if (!string.IsNullOrEmpty(data))
		{
			ReturnParams = data.Split(';');
		}
		if (IsActive())
		{
			OnResultReady();
		}
	}

	/// <summary>
	/// Sends the error through HandleResponse as a semicolon message, which stores it in
	/// ReturnParams and raises OnResultReady if the state is active. The retry count is left as it
	/// is and no notification is sent.
	/// </summary>
	protected void ReportError(LicenseError error)
	{
		m_LicenseCheckInProgress = false;
		switch (error)
		{
		default:
			throw new ArgumentOutOfRangeException("error");
		case LicenseError.InvalidPackageName:
			HandleResponse("error;invalidpackagename");
			break;
		case LicenseError.UserIdMismatch:
			HandleResponse("error;nonmatchinguid");
			break;
		case LicenseError.NotMarketManaged:
			HandleResponse("error;notmarketmanaged");
			break;
		case LicenseError.InvalidPublicKey:
			HandleResponse("error;invalidpublickey");
			break;
		case LicenseError.MissingPermission:
			HandleResponse("error;missingpermission");
			break;
		case LicenseError.NotLicensed:
			HandleResponse("response;notlicensed");
			break;
		}
	}

	/// <summary>
	/// Every outcome clears the in-progress flag first, so StartCheck can issue another check.
	/// </summary>
	protected void ApplyStatus(LicenseStatus status)
	{
		m_LicenseCheckInProgress = false;
		switch (status)
		{
		case LicenseStatus.Licensed:
			// Success clears the retry count and records the current time as the last success,
			// saving both before the notification goes out.
			SetRetriesLeft(0);
			StoreLastLicenseCheckTimestamp();
			if (m_LastLicensingStatus != 0)
			{
				PlatformHelper.LogInfo(LogCat.PLUGINS, "sending 'licensed' upon server response 'licensed'");
				m_LastLicensingStatus = LicenseStatus.Licensed;
			}
			GrantLicense();
			break;
		case LicenseStatus.Retry:
			// With the defaults from Initialize (10 used, timestamp 52 hours back) this test fails
			// at once, so a first-run Retry is NotLicensed. With 3 used and a success 10 hours ago
			// it passes, the count becomes 4, and no notification is sent.
			if (m_RetriesUsed < MAX_LICENSE_RETRIES && m_LicenseCheckTimestamp.AddHours(52.0) > DateTime.UtcNow)
			{
				SetRetriesLeft(m_RetriesUsed + 1);
				if (m_LastLicensingStatus != 0)
				{
					PlatformHelper.LogInfo(LogCat.PLUGINS, "sending 'licensed' upon server response 'retry'");
					m_LastLicensingStatus = LicenseStatus.Licensed;
				}
				break;
			}
			PlatformHelper.LogInfo(LogCat.PLUGINS, "sending 'not licensed' upon server response 'retry', because retries are used up");
			m_LastLicensingStatus = LicenseStatus.NotLicensed;
			// LogReturnParams here sends a LicenseNotification whose Licensed field keeps its
			// default of false.
			LogReturnParams();
			break;
		case LicenseStatus.NotLicensed:
			m_LastLicensingStatus = LicenseStatus.NotLicensed;
			// Setting the count to the maximum means later Retry outcomes also stay not licensed
			// until a Licensed reply resets it.
			SetRetriesLeft(MAX_LICENSE_RETRIES);
			PlatformHelper.LogInfo(LogCat.PLUGINS, "sending 'not licensed' upon server response 'not licensed'");
			LogReturnParams();
			break;
		}
	}

	public void Initialize(string packageName, string publicKey, string saltBytes)
	{
		m_PackageName = packageName;
		m_LicenseNonce = 0;
		m_VersionCode = string.Empty;
		m_PublicKeyBase64 = publicKey;
		LoadPublicKey(publicKey);
		m_PrefsObfuscator = new PrefsObfuscator(Encoding.ASCII.GetBytes(m_PublicKeyBase64));
		// These defaults stay in place when the prefs hold nothing readable, which makes a first
		// Retry fail at once.
		m_RetriesUsed = MAX_LICENSE_RETRIES;
		m_LicenseCheckTimestamp = DateTime.UtcNow.AddHours(-52.0);
		bool isEditor = Application.isEditor;
		// In the editor the plugin and stored prefs are skipped, and StartCheck(true) grants the
		// license directly.
		if (isEditor)
		{
			m_LicenseManagerInitialized = true;
			StartCheck(isEditor);
			return;
		}
		LoadRetriesUsed();
		LoadLicenseCheckTimestamp();
		PlatformHelper.LogInfo(LogCat.PLUGINS, $"initializing {m_RetriesUsed}, {m_LicenseCheckTimestamp}, {publicKey}");
		m_TimeoutChecker.StartDelayedCall(HasResults, CALLBACK_TIMEOUT);
		CallPlugin("Init", packageName);
	}

	/// <summary>
	/// Expects the text before the first ':' to hold '|'-separated fields: code, nonce, package
	/// name, version code, user id, timestamp. Fewer than six fields returns null. A numeric field
	/// that fails to parse stays 0, and text after ':' is kept only when there is exactly one ':'.
	/// </summary>
	protected LicenseResponse ParseResponse(string call)
	{
		string[] array = call.Split(':');
		if (array.Length == 0)
		{
			PlatformHelper.LogError("blank response");
			return null;
		}
		string[] array2 = array[0].Split('|');
		if (array2.Length < 6)
		{
			PlatformHelper.LogError("wrong number of fields in response data");
			return null;
		}
		LicenseResponse responseData = new LicenseResponse();
		int.TryParse(array2[0], out responseData.ResponseCode);
		int.TryParse(array2[1], out responseData.Nonce);
		responseData.PackageName = array2[2];
		responseData.VersionCode = array2[3];
		responseData.UserId = array2[4];
		long.TryParse(array2[5], out responseData.Timestamp);
		if (array.Length == 2)
		{
			responseData.ExtraData = array[1];
		}
		return responseData;
	}

	protected new void LogReturnParams()
	{
		ControlNode.SendNotification(new LicenseNotification(), true);
	}

	protected void GrantLicense()
	{
		LicenseNotification licenseData = new LicenseNotification();
		licenseData.Licensed = true;
		ControlNode.SendNotification(licenseData, true);
	}

	protected void SetRetriesLeft(int retries)
	{
		WritePlayerPrefsValue(MAX_RETRIES_KEY, retries.ToString());
		m_RetriesUsed = retries;
	}

	/// <summary>
	/// Only codes 0, 1 and 2 carry signed data. For those, every check must pass, or ReportError
	/// ends the call before the switch. Other codes go straight to the switch, where server errors
	/// become Retry and setup errors go to ReportError. Code 2 is accepted like 0.
	/// </summary>
	protected void VerifyResponse(int responseCode, string signedData, string signature)
	{
		LicenseResponse responseData;
		if (responseCode == 0 || responseCode == 1 || responseCode == 2)
		{
			if (!VerifySignature(signedData, signature))
			{
				PlatformHelper.LogError("could not verify signed data");
				ReportError(LicenseError.InvalidPublicKey);
				return;
			}
			responseData = ParseResponse(signedData);
			if (responseData == null)
			{
				PlatformHelper.LogError("could not parse response");
				ReportError(LicenseError.NotLicensed);
				return;
			}
			if (responseData.ResponseCode != responseCode)
			{
				PlatformHelper.LogError($"response codes do not match, {responseData.ResponseCode} != {responseCode}");
				ReportError(LicenseError.NotLicensed);
				return;
			}
			if (responseData.Nonce != m_LicenseNonce)
			{
				PlatformHelper.LogError("nonce does not match");
				ReportError(LicenseError.NotLicensed);
				return;
			}
			if (!responseData.PackageName.Equals(m_PackageName))
			{
				PlatformHelper.LogError("package name does not match");
				ReportError(LicenseError.NotLicensed);
				return;
			}
			if (!responseData.VersionCode.Equals(m_VersionCode))
			{
				PlatformHelper.LogError("version codes do not match, " + responseData.VersionCode + " != " + m_VersionCode);
				ReportError(LicenseError.NotLicensed);
				return;
			}
			if (string.IsNullOrEmpty(responseData.UserId))
			{
				PlatformHelper.LogError("user identifier is empty");
				ReportError(LicenseError.NotLicensed);
				return;
			}
		}
		switch (responseCode)
		{
		case 0:
		case 2:
			PlatformHelper.LogInfo("licensed");
			ApplyStatus(LicenseStatus.Licensed);
			break;
		case 1:
			PlatformHelper.LogInfo("not licensed");
			ApplyStatus(LicenseStatus.NotLicensed);
			break;
		case 257:
			PlatformHelper.LogError("error contacting licensing server");
			ApplyStatus(LicenseStatus.Retry);
			break;
		case 4:
			PlatformHelper.LogError("an error has occured on the licensing server");
			ApplyStatus(LicenseStatus.Retry);
			break;
		case 5:
			PlatformHelper.LogError("licensing server is refusing to talk to this device, over quota");
			ApplyStatus(LicenseStatus.Retry);
			break;
		case 258:
			PlatformHelper.LogError("invalid package name");
			ReportError(LicenseError.InvalidPackageName);
			break;
		case 259:
			PlatformHelper.LogError("user identifier not matching");
			ReportError(LicenseError.UserIdMismatch);
			break;
		case 3:
			PlatformHelper.LogError("application is not market managed");
			ReportError(LicenseError.NotMarketManaged);
			break;
		default:
			PlatformHelper.LogError("unknown response code for license check");
			break;
		}
	}

	/// <summary>
	/// Takes the 256 bytes starting at offset 33 of the decoded key as the key bytes and the last
	/// three bytes as m_SaltBytes. A decoded key shorter than 289 bytes makes the indexing throw.
	/// </summary>
	protected void LoadPublicKey(string publicKey)
	{
		byte[] array = Convert.FromBase64String(publicKey);
		m_PublicKeyBytes = new byte[256];
		m_SaltBytes = new byte[3];
		for (int i = 0; i < 256; i++)
		{
			m_PublicKeyBytes[i] = array[i + 33];
		}
		for (int j = 0; j < m_SaltBytes.Length; j++)
		{
			m_SaltBytes[j] = array[array.Length - m_SaltBytes.Length + j];
		}
	}

	protected void LogHexBytes(byte[] data)
	{
		string separator = string.Empty;
		PlatformHelper.LogInfo(string.Join(separator, Array.ConvertAll(data, (byte x) => x.ToString("x2"))));
	}

	/// <summary>
	/// Hashes the UTF-8 signed data with DigestHasher and runs the decoded signature through a
	/// SignatureVerifier built from the salt and key bytes. It accepts only if the hash equals the
	/// last hash-length bytes of the output block.
	/// </summary>
	protected bool VerifySignature(string signedData, string signature)
	{
		DigestHasher hasher = new DigestHasher();
		byte[] bytes = Encoding.UTF8.GetBytes(signedData);
		byte[] array = hasher.ComputeHash(bytes);
		byte[] value = Convert.FromBase64String(signature);
		SignatureVerifier verifier = new SignatureVerifier(new KeyBlob(m_SaltBytes), new KeyBlob(m_PublicKeyBytes), false);
		byte[] array2 = new byte[verifier.GetOutputBlockSize()];
		verifier.ProcessBlock(value, 0, array2, 0);
		// Every byte is compared; flag turns false at the first mismatch and stays false.
		bool flag = true;
		for (int i = 0; i < array.Length; i++)
		{
			flag = flag && array[i] == array2[array2.Length - array.Length + i];
		}
		return flag;
	}

	private string ReadEncryptedPrefsValue(string prefsKey)
	{
		if (!PlayerPrefs.HasKey(prefsKey))
		{
			PlatformHelper.LogInfo("readEncryptedPref, key " + prefsKey + " not found");
			return string.Empty;
		}
		string @string = PlayerPrefs.GetString(prefsKey, string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			PlatformHelper.LogInfo("readEncryptedPref (" + prefsKey + "): value is empty");
			return string.Empty;
		}
		try
		{
			byte[] bytesToDecrypt = Convert.FromBase64String(@string);
			byte[] bytes = m_PrefsObfuscator.Deobfuscate(bytesToDecrypt, 0);
			return Encoding.UTF8.GetString(bytes);
		}
		catch (Exception)
		{
			PlatformHelper.LogInfo("readEncryptedPref (" + prefsKey + "): decoding error");
			return string.Empty;
		}
	}

	private void LoadRetriesUsed()
	{
		string value = ReadEncryptedPrefsValue(MAX_RETRIES_KEY);
		int result;
		if (int.TryParse(value, out result))
		{
			m_RetriesUsed = result;
		}
	}

	private void LoadLicenseCheckTimestamp()
	{
		string value = ReadEncryptedPrefsValue(TIMESTAMP_KEY);
		DateTime result;
		if (DateTime.TryParse(value, out result))
		{
			m_LicenseCheckTimestamp = result;
		}
	}

	private void WritePlayerPrefsValue(string prefsKey, string content)
	{
		PlayerPrefs.DeleteKey(prefsKey);
		byte[] bytes = Encoding.UTF8.GetBytes(content);
		byte[] bytesToEncrypt = m_PrefsObfuscator.Obfuscate(bytes, 0);
		string value = Convert.ToBase64String(bytesToEncrypt);
		PlayerPrefs.SetString(prefsKey, value);
		if (!PlayerPrefs.GetString(prefsKey).Equals(value))
		{
			PlatformHelper.LogError("error, could not write player prefs value for " + prefsKey);
		}
	}

	private void StoreLastLicenseCheckTimestamp()
	{
		m_LicenseCheckTimestamp = DateTime.UtcNow;
		// Written with DateTime.ToString and read back by DateTime.TryParse in
		// LoadLicenseCheckTimestamp.
		WritePlayerPrefsValue(TIMESTAMP_KEY, m_LicenseCheckTimestamp.ToString());
	}
}
