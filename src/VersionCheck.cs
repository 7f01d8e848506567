/*
 * Compares the running build's version with the one published in the app store. Five seconds after
 * start, Update runs the check once. DoVersionCheck requests the store lookup for the bundle id,
 * and the GetVersion coroutine waits for the reply. It pulls the version and description out of
 * the reply text with GetKey, and DisplayVersionMessage enables the message's renderer when the
 * versions differ.
 */
using UnityEngine;
using System;
using System.Collections;

public class VersionCheck : MonoBehaviour
{
	public string AppStoreURL = string.Empty;

	public string StoreVersion = string.Empty;

	public string ReleaseDescription = string.Empty;

	public GameObject NewVersionMessage;

	private float fTimer = 0;
	private bool bDoneTest = false;

	/// <summary>
	/// Plain string scan, not a JSON parse. Example: with key "version": and text containing
	/// "version":"1.2", the position moves past the key plus one character, the opening quote, and
	/// the result ends at the next double quote, giving 1.2. Returns an empty string when the key
	/// is absent.
	/// </summary>
	string GetKey(string strText, string strKey)
	{
		// Escaped quotes become single quotes, so the closing-quote search does not stop inside a
		// value.
		strText = strText.Replace("\\\"", "\'");

		int position = strText.IndexOf(strKey);

		string strResult = string.Empty;

		if (position >= 0)
		{
			position += strKey.Length + 1;

			strResult = strText.Substring(position);

			position = strResult.IndexOf("\"");

			if (position >= 0)
			{
				strResult = strResult.Substring(0,position);
			}
		}

		return strResult;
	}


	void DisplayVersionMessage()
	{
		// A plain string inequality, not a newer-than test, so an empty StoreVersion also shows
		// the message.
		if (Revision.Version != StoreVersion && NewVersionMessage != null)
		{
			Renderer renderer = NewVersionMessage.GetComponent<Renderer>();

			if ((bool) renderer)
			{
				renderer.enabled = true;
			}
		}
	}

	IEnumerator GetVersion(WWW www)
	{
		// Wait for download to complete
		yield return www;

		if (www.error != null)
		{
			Starship.Log("Version check error - "+www.error);
		}
		else
		{
			StoreVersion = GetKey(www.text, "\"version\":");

			Starship.Log("StoreVersion : "+StoreVersion);

			ReleaseDescription = GetKey(www.text, "\"description\":");

			Starship.Log(ReleaseDescription);

			DisplayVersionMessage();
		}
	}

	void DoVersionCheck(string CountryCode)
	{
		// Only a local-area connection is accepted; carrier data and no network both skip the
		// check.
		if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			Starship.Log("No network so can't version check...");

			return;
		}

		string strAppStoreURL = "http://itunes.apple.com/"+CountryCode+"/lookup?bundleId="+Revision.BundleIdentifer;

		WWW www = new WWW(strAppStoreURL);

		StartCoroutine(GetVersion(www));
	}

	void Start()
	{
		fTimer = 0;
	}

	void Update()
	{
		fTimer += Time.deltaTime;

		if (fTimer > 5.0f && !bDoneTest)
		{
			// Set before the check, so it runs once even if DoVersionCheck returns early for lack
			// of network.
			bDoneTest = true;

			this.DoVersionCheck("fi");
		}
	}
}
