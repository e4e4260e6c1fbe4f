/*
 * Achievement store with its own PlayerPrefs prefix and file, loaded by Init.
 */
using System.Security.Cryptography;

using UnityEngine;

public class ConfDataAchievement : ConfData 
{
	public ConfDataAchievement() : base("6K+35Yu/5Lyg5pKt", "Common1.MPQ")
	{
	}

	public bool Init()
	{
		Read();
		return true;
	}
}
