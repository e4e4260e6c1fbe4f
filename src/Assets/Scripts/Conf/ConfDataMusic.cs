/*
 * Music settings store whose Init only loads saved values.
 */
using System.Security.Cryptography;

using UnityEngine;

public class ConfDataMusic : ConfData 
{
	public ConfDataMusic() : base("6K+35Yu/56C06Kej", "Common3.MPQ")
	{
	}

	public bool Init()
	{
		Read();

		return true;
	}
}
