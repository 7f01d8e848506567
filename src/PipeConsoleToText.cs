/*
 * Shows logged exceptions in the attached GUIText: while enabled it receives every log message,
 * keeps only exceptions with a shortened stack trace, and offers a button that clears and hides
 * the text.
 */
using UnityEngine;

[RequireComponent(typeof(GUIText))]
public class PipeConsoleToText : Singleton<PipeConsoleToText>
{
	private GUIText		m_text;
	private bool		m_hasText;

	
	void Awake()
	{
		m_text = GetComponent<GUIText>();
		m_text.enabled = false;
		m_text.text = string.Empty;
	}
		
	void OnEnable()
	{
		Application.RegisterLogCallback(HandleLog);
	}
	void OnDisable()
	{
		Application.RegisterLogCallback(null);
	}
	
	void OnGUI()
	{
		if (m_hasText == false)
		{
			return;
		}
		
		if (GUI.Button(new Rect(10,10,500,80), "Clear log"))
		{
			m_text.text = string.Empty;
			m_hasText = false;
			m_text.enabled = false;
		}
	}
	
	
	/// <summary>
	/// Splitting on newline counts a trailing empty element, so text ending in a newline counts one
	/// extra line; input with fewer than numLines pieces is returned unchanged.
	/// </summary>
	private string	KeepLastLinesOnly(string inputMultiline, int numLines)
	{
		string[] lines = inputMultiline.Split(new char[] {'\n'});
		if (lines.Length < numLines)
		{
			return inputMultiline;
		}
		
		string resultStr = string.Empty;
		for (int i = lines.Length - numLines;
		     i < lines.Length;
			 i++)
		{
			resultStr += lines[i] + "\n";
		}
		
		return resultStr;
	}
	private string	KeepFirstLinesOnly(string inputMultiline, int numLines)
	{
		string[] lines = inputMultiline.Split(new char[] {'\n'});
		if (lines.Length < numLines)
		{
			return inputMultiline;
		}
		
		string resultStr = string.Empty;
		for (int i = 0;
		     i < numLines;
			 i++)
		{
			resultStr += lines[i] + "\n";
		}
		
		return resultStr;
	}
	
	/// <summary>
	/// Each exception appends its message, the first six stack lines and a separator, and the whole
	/// text is then cut to its last 40 lines.
	/// </summary>
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		switch (type)
		{
			case LogType.Assert:
			case LogType.Log:
			case LogType.Warning:
			case LogType.Error:
				return;
			case LogType.Exception:
				break;
		}
		
		
		string outputString = m_text.text;
		outputString += logString + "\n";
		outputString += KeepFirstLinesOnly(stackTrace, 6);
		outputString += "==================================\n";
		outputString = KeepLastLinesOnly(outputString, 40);
		m_text.text = outputString;
		m_text.enabled = true;
		m_hasText = true;
	}
}
