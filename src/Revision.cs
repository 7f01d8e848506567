/*
 * Holds static build-identification strings: a build label, the bundle identifier, the version and
 * the texture compression setting.
 */
using System;
using UnityEngine;

public class Revision : MonoBehaviour 
{
	public static string Current = " ( 2/12/2015 5:05:40 PM )";
    public static string BundleIdentifer = "com.example.priviriasuperheroes";
    public static string Version = "1.0";
	public static string TextureCompression = String.Empty;
}
