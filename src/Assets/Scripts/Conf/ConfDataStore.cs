/*
 * Records installed items by ID as 0 or 1 and saves after every change.
 */
using System.Security.Cryptography;

using UnityEngine;

public class ConfDataStore : ConfData 
{
	public ConfDataStore() : base("6L+d6ICF5b+F56m2", "Common4.MPQ")
	{
	}

	public bool Init()
	{
		Read();

		return true;
	}
	
	public bool IsInstall(int iID)
	{
		// Only exactly 1 counts as installed; an absent key reads as 0.
		int iXY = GetInt("MInstall_" + iID, 0);
		if (iXY != 1)
		{
			return false;
		}

		return true;
	}

	public void Install(int iID)
	{
		SetInt("MInstall_" + iID, 1);
		Write();
	}

	public void UnInstall(int iID)
	{
		SetInt("MInstall_" + iID, 0);
		Write();
	}
}
