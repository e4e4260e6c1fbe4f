/*
 * Keeps string key/value settings in memory and stores them as an XML list of item elements. The
 * list is RC2-encrypted and written to one file under the Android data path. Typed setters store
 * every value as text, and the getters parse it back, falling back to the default only when the
 * key is absent. Read clears memory, imports numbered PlayerPrefs entries and deletes them, then
 * merges the file. If any entries were imported, it writes the merged result back. Subclasses
 * supply the entry prefix and file name.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

public class ConfData 
{
	protected string m_strKey = string.Empty;
	protected string m_strFile = string.Empty;
	protected Dictionary<string, string> m_Dic = new Dictionary<string, string>();
	/// <summary>
	/// The same IV serves Encrypt and Decrypt, so changing it makes files written earlier
	/// undecryptable.
	/// </summary>
	protected byte[] m_bytIV = 
	{ 
		0x5A, 0x20, 0x36, 0x3E, 0x53, 0x4E, 0x5A, 0x5B, 
		0x18, 0x41, 0x47, 0x27, 0x18, 0x3F, 0x25, 0x1C 
	};
	/// <summary>
	/// Static, so every store shares this RC2 key. A failure inside Encrypt or Decrypt is caught
	/// there, which turns it into a skipped write or an empty read.
	/// </summary>
	public static byte[] m_bytKey = null; 

	public ConfData(string strKey, string strFile)
	{
		m_strKey = strKey;
		m_strFile = strFile;
	}

	public void SetString(string strKey, string strValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			m_Dic.Add(strKey, strValue);
		}
		else
		{
			m_Dic[strKey] = strValue;
		}
	}

	public string GetString(string strKey, string strDefaultValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			return strDefaultValue;
		}
		else
		{
			return m_Dic[strKey];
		}
	}

	public void SetInt(string strKey, int iValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			m_Dic.Add(strKey, iValue.ToString());
		}
		else
		{
			m_Dic[strKey] = iValue.ToString();
		}
	}

	public int GetInt(string strKey, int iDefaultValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			return iDefaultValue;
		}
		else
		{
			// A present but malformed value goes to Parse.str2int rather than returning
			// iDefaultValue.
			return Parse.str2int(m_Dic[strKey]);
		}
	}

	public void SetBool(string strKey, bool bValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			m_Dic.Add(strKey, bValue.ToString());
		}
		else
		{
			m_Dic[strKey] = bValue.ToString();
		}
	}

	public bool GetBool(string strKey, bool bDefaultValue)
	{
		if (!m_Dic.ContainsKey(strKey))
		{
			return bDefaultValue;
		}
		else
		{
			return Parse.str2Bool(m_Dic[strKey]);
		}
	}

	public void Write()
	{
		// Out always emits at least a root element, even for an empty dictionary. A null buffer
		// therefore means encryption failed, and the existing file is left untouched.
		byte[] buffer = Encrypt(Out());
		if (buffer == null)
		{
			return;
		}

		try
		{
			// FileMode.Create truncates the previous file. The empty catch makes a failed save
			// silent.
			FileStream fm = new FileStream(Conf.Instance.m_ConfAndroid.DataPath + m_strFile, FileMode.Create);
			fm.Write(buffer, 0, buffer.Length);
			fm.Close();
		}
		catch
		{
		}
	}

	public void Read()
	{
		m_Dic.Clear();

		bool bUpdate = false;

		// Imports entries named prefix0, prefix1, … in order, stopping at the first missing index
		// or after 10000. Each entry is base64 ciphertext and is deleted once read.
		for (int i = 0; i < 10000; i++)
		{
			string strKey = m_strKey + i;
			if (!PlayerPrefs.HasKey(strKey))
			{
				break;
			}

			In(Decrypt(Convert.FromBase64String(PlayerPrefs.GetString(strKey, string.Empty))));
			PlayerPrefs.DeleteKey(strKey);
			bUpdate = true;
		}

		if (bUpdate)
		{
			PlayerPrefs.Save();
		}

		// The file is merged after the PlayerPrefs values, so for a duplicate key the file's value
		// wins. A missing or unreadable file leaves only the imported values.
		try
		{
			FileStream fm = new FileStream(Conf.Instance.m_ConfAndroid.DataPath + m_strFile, FileMode.Open);
			byte[] buffer = new byte[fm.Length];
			fm.Read(buffer, 0, buffer.Length);
			fm.Close();
			In(Decrypt(buffer));
		}
		catch
		{
		}

		// The PlayerPrefs copies are deleted, so the file must be rewritten or the imported values
		// would be lost on the next Read.
		if (bUpdate)
		{
			Write();
		}
	}

	private string Out()
	{
		string strXML = string.Empty;
		using (MemoryStream fm = new MemoryStream())
		{
			XmlWriterSettings myXmlWriterSettings = new XmlWriterSettings();
			myXmlWriterSettings.Encoding = new UTF8Encoding(false);
			using (XmlWriter xw = XmlWriter.Create(fm, myXmlWriterSettings))
			{
				xw.WriteStartDocument(false);
				xw.WriteStartElement("root");
				List<string> keys = new List<string>(m_Dic.Keys);				
				for(int i = 0, iEnd = keys.Count; i < iEnd; ++i)
				{						
					string strKey = keys[i];					
					xw.WriteStartElement("item");
					xw.WriteStartAttribute("key");
					xw.WriteString(strKey);
					xw.WriteEndAttribute();
					xw.WriteStartAttribute("value");
					xw.WriteString(m_Dic[strKey]);
					xw.WriteEndAttribute();
					xw.WriteEndElement();
				}
				xw.WriteEndElement();
				xw.WriteEndDocument();
			}
			// The encoding was set to UTF-8 without a byte-order mark, so the returned string has
			// no leading marker character.
			strXML = UTF8Encoding.UTF8.GetString(fm.ToArray());
		}

		return strXML;
	}

	private void In(string strXML)
	{
		// Decrypt returns an empty string on any failure, so a bad or missing source adds nothing
		// here.
		if (strXML.Length == 0)
		{
			return;
		}

		using (XmlTextReader xr = new XmlTextReader(new StringReader(strXML)))
		{
			// With no resolver, the reader does not fetch external DTDs or entities.
			xr.XmlResolver = null;
			while (xr.Read())
			{
				if (xr.NodeType == XmlNodeType.Element && xr.Name.CompareTo("item") == 0)
				{							
					string strKey = xr.GetAttribute("key");
					string strValue = xr.GetAttribute("value");
					// Items are applied in document order, so a later item with the same key
					// overwrites an earlier one.
					SetString(strKey, strValue);
				}
			}
		}
	}

	private byte[] Encrypt(string strXML)
	{
		if (strXML.Length == 0)
		{
			return null;
		}

		try
		{
			byte[] data = UTF8Encoding.UTF8.GetBytes(strXML);
			SymmetricAlgorithm mCSP = new RC2CryptoServiceProvider();
			MemoryStream ms = new MemoryStream();
			CryptoStream encStream = new CryptoStream(ms, mCSP.CreateEncryptor(ConfData.m_bytKey, m_bytIV), CryptoStreamMode.Write);
			encStream.Write(data, 0, data.Length);
			// FlushFinalBlock pads and writes the last block; without it, ms would lack the final
			// bytes.
			encStream.FlushFinalBlock();
			return ms.ToArray();
		}
		catch
		{
			return null;
		}
	}

	private string Decrypt(byte[] buffer)
	{
		if (buffer == null || buffer.Length == 0)
		{
			return string.Empty;
		}

		try
		{
			SymmetricAlgorithm mCSP = new RC2CryptoServiceProvider();
			MemoryStream ms = new MemoryStream();
			CryptoStream encStream = new CryptoStream(ms, mCSP.CreateDecryptor(ConfData.m_bytKey, m_bytIV), CryptoStreamMode.Write);
			encStream.Write(buffer, 0, buffer.Length);
			encStream.FlushFinalBlock();
			// Any decryption error, such as bad padding or a null key, is caught below and
			// returned as an empty string.
			return UTF8Encoding.UTF8.GetString(ms.ToArray());
		}
		catch
		{
			return string.Empty;
		}
	}
}
