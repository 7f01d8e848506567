/*
 * Pairs a string key with any Unity object; [Serializable] lets Unity save both public fields.
 */
using System;
using UnityEngine;

[Serializable]
public class KVP
{
    public string key;
    public UnityEngine.Object obj;
}
