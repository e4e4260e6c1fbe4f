/*
 * Holds global values: a point total, a per-version logon count and the install state of three
 * props. The point total is cached in a SafeNumber and mirrored to the Global_LePoint key. Init
 * must run first so the cache and props load from storage. AddLogonCount, AddLePoint and WriteProp
 * each rewrite the whole file at once.
 */
using System.Security.Cryptography;

using UnityEngine;

public class ConfDataGlobal : ConfData 
{
	public SafeNumber m_LePoint = new SafeNumber(90);
	
	public PropAdGameDel m_PropAdGameDel = new PropAdGameDel();
	public PropAdAllDel m_PropAdAllDel = new PropAdAllDel();
	public PropStarAdd1 m_PropStarAdd1 = new PropStarAdd1();

	public ConfDataGlobal() : base("5Yqg5a+G5pWw5o2u", "Common2.MPQ")
	{
	}

	public bool Init()
	{
		Read();
		
		m_LePoint.Set(GetInt("Global_LePoint", 0));

		ReadProp();

		return true;
	}
	
	/// <summary>
	/// The key embeds Conf.Instance.Ver, so each version starts counting logons from zero.
	/// </summary>
	public int GetLogonCount()
	{
		return GetInt("Global_" + Conf.Instance.Ver + "_LogonCount", 0);
	}

	public void AddLogonCount()
	{
		int iCount = GetLogonCount();
		SetInt("Global_" + Conf.Instance.Ver + "_LogonCount", iCount + 1);
		Write();
	}

	public void AddLePoint(int iPoint)
	{
		m_LePoint.Add(iPoint);
		SetInt("Global_LePoint", m_LePoint.Get());
		Write();
	}

	public int GetLePoint()
	{
		return m_LePoint.Get();
	}

	public void ReadProp()
	{
		m_PropAdGameDel.SetInstall(GetInt("Global_PropAdGameDel", 0));
		m_PropAdAllDel.SetInstall(GetInt("Global_PropAdAllDel", 0));
		m_PropStarAdd1.SetInstall(GetInt("Global_PropStarAdd1", 0));
	}

	public void WriteProp()
	{
		SetInt("Global_PropAdGameDel", m_PropAdGameDel.GetInstall());
		SetInt("Global_PropAdAllDel", m_PropAdAllDel.GetInstall());
		SetInt("Global_PropStarAdd1", m_PropStarAdd1.GetInstall());
		Write();
	}
}
