/*
 * Queues analytics events and sends them to a server one at a time as HTTP GET requests, keeping
 * unsent events in save data between sessions. The static methods reach a single instance, which
 * is created on first use from the AnalyticsSender resource. Awake registers the instance and
 * reloads saved events, and Start marks it ready. Update then sends the queue head with an MD5
 * checksum, and WaitForRequest removes that head only after a successful reply, so a failed event
 * is retried.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

public class analyticsSend : MonoBehaviour
{

	public string serverAddress = "http://analytics.example:8137";
	public string productID = "testapp";
	
	private string uri="/incing?q=";
	private Queue<analytics_events> dataToSend = new Queue<analytics_events>();
	
	private enum WWWState {Nothing, Ready, Sending, Failed};
	private string lastFullURL = string.Empty;
	private string lastSent;
	/// <summary>
	/// Starts as Nothing, the enum default, so Update sends nothing until Start sets it to Ready;
	/// while a request is in flight, Sending stops Update from issuing a second one.
	/// </summary>
	private WWWState comsStatus;
	private byte[] saveArray;
	
	private static analyticsSend m_instance;
	
	private static analyticsSend Instance
	{
		get
		{
			if(m_instance == null)
			{
				Starship.Log("analyticsSend creating instance...");
				// Instantiating runs the new object's Awake, which assigns m_instance, so the
				// asserts that follow check that registration.
				GameObject tAnalytics = Instantiate(Resources.Load("AnalyticsSender")) as GameObject;
				Starship.Assert(tAnalytics != null, "Couldn't load AnalyticsSender");
				Starship.Assert(m_instance != null, "No instance from AnalyticsSender");
				Starship.Assert(m_instance == tAnalytics.GetComponentInChildren<analyticsSend>(), "AnalyticsSender instance found manually doesn't match registered instance");
				// An instance that registered itself through its own Awake never passes through
				// here and keeps productID unchanged.
				m_instance.productID += "_Google";
				DontDestroyOnLoad(tAnalytics);
				tAnalytics.transform.parent = PersistentRuntimeObjects.GetRootObject().transform;
				Starship.Log("AnalyticsSender returning newly created instance");
			}
			return m_instance;
		}
	}
	
	void Start()
	{
		comsStatus = WWWState.Ready;
	}
	
	void fillQueueFromBytes()
	{
		// The saved layout is a four-byte event count followed by one four-byte int per event, in
		// BitConverter's byte order.
		saveArray = SaveData.LoadByteArrayExplicitKey("AnalyticsDump");
		// The saved copy is deleted once read, so the same events are not loaded again in a later
		// session.
		SaveData.DeleteByteArrayExplicitKey("AnalyticsDump");
		if(saveArray != null && saveArray.Length > 0)
		{
			int numItems = System.BitConverter.ToInt32(saveArray,0);
			int intSize = 4;
			int offSet = intSize;
			for(int i = 0; i < numItems; i++)
			{
				//add each item to queue
				dataToSend.Enqueue((analytics_events)System.BitConverter.ToInt32(saveArray,offSet));
				offSet += intSize;
			}
		}
	}

	void Awake()
	{
		m_instance = this;
		fillQueueFromBytes();
	}
	
	/// <summary>
	/// Empties the queue while writing it, except an event still being sent, so events queued after a flush start a fresh list.
	/// Example: 3 events give a 16-byte array.
	/// </summary>
	void flushQueueTobytes()
	{
		int numItems = dataToSend.Count;
		// The head is still being sent, so it stays queued and is not written out.
		bool keepHead = comsStatus == WWWState.Sending && numItems > 0;
		analytics_events head = default(analytics_events);
		if(keepHead)
		{
			head = dataToSend.Dequeue();
			numItems--;
		}
		saveArray = new byte[(numItems + 1) * 4];
		int intSize = 4;
		// Read after the head was removed, so it equals numItems.
		byte[] countBytes = System.BitConverter.GetBytes(dataToSend.Count);
		saveArray[0] = countBytes[0];
		saveArray[1] = countBytes[1];
		saveArray[2] = countBytes[2];
		saveArray[3] = countBytes[3];
		int offSet = intSize;
		for(int i = 0; i < numItems; i++)
		{
			byte[] enumBytes = System.BitConverter.GetBytes((int)dataToSend.Dequeue());
			saveArray[offSet] = enumBytes[0];
			saveArray[offSet+1] = enumBytes[1];
			saveArray[offSet+2] = enumBytes[2];
			saveArray[offSet+3] = enumBytes[3];
			offSet += intSize;
		}
		if(keepHead)
		{
			dataToSend.Enqueue(head);
		}
		SaveData.SaveByteArrayExplicitKey(saveArray,"AnalyticsDump");
	}
	
	public static void FlushStats()
	{
		if(Instance)
		{
			Instance.flushQueueTobytes();
		}
	}
	
	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		// check for errors
		if (www.error == null)
		{
			// Removes the event that was just sent; Update only peeked at it.
			lastSent = dataToSend.Dequeue().ToString();
			comsStatus = WWWState.Ready;
		} else {
			// The failed event stays at the head and Update retries it after a wait.
			comsStatus = WWWState.Failed;
			yield return new WaitForSeconds(10.0f);
			comsStatus = WWWState.Ready;
		}
	}
	
	private void sendEventID(analytics_events attribute_id)
	{
		dataToSend.Enqueue(attribute_id);
	}
	
	public static void SendEvent(analytics_events attribute_id)
	{
		if(Instance)
		{
			Instance.sendEventID(attribute_id);
		}
	}
	
	private string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider  md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Writes two lowercase hex digits per byte; MD5's 16 bytes already make 32 characters.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
	
	// Update is called once per frame
	void Update ()
	{
		if(comsStatus == WWWState.Ready && dataToSend.Count > 0)
		{
			string theRequest = serverAddress+uri+productID+":"+dataToSend.Peek().ToString();
			// The checksum covers the whole URL before the cs parameter is appended.
			string cs = Md5Sum(theRequest);
			theRequest += "&cs="+cs;
			lastFullURL = theRequest;
			WWW www = new WWW(theRequest);
			comsStatus = WWWState.Sending;
			StartCoroutine(WaitForRequest(www));
		}
	}
	
}
