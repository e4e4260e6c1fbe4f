/*
 * Records timed touch and score events during a game, saves or uploads them as RC2-encrypted XML,
 * and plays them back by time. StartGame either clears the records for a new game or rewinds them
 * for replay. StopGame stores the result summary that UpLoad and Write put on the root element.
 * Read rebuilds the records from a saved file through AddRecord, and GetRecord then hands out due
 * records one at a time, using a cursor and each record's Show flag.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class RecordItem
{
	public float GameTime{set;get;}
	public RecordType Type{set;get;}
	public int Index{set;get;}
	public Vector2 Pos{set;get;}
	public Vector2 StartPos{set;get;}
	public bool Show{set;get;}
}

public class RePlay
{
	private List<RecordItem> m_Records=new List<RecordItem>();
	/// <summary>
	/// Index of the first record GetRecord still has to check; every record before it has already
	/// been shown.
	/// </summary>
	private int m_iSegPos;
	
	public RePlay()
	{
	}
	
	public int Ver
	{
		set;
		get;
	}
	
	public int ID
	{
		set;
		get;
	}
	
	public int Hard
	{
		set;
		get;
	}
	
	public int Score
	{
		set;
		get;
	}
	
	public int Hit
	{
		set;
		get;
	}
	
	public int MaxHit
	{
		set;
		get;
	}
	
	public int Mis
	{
		set;
		get;
	}
	
	public int Bomb
	{
		set;
		get;
	}
	
	public int MaxUnClickCount
	{
		set;
		get;
	}
	
	/// <summary>
	/// Normal starts an empty recording. Both replay modes keep the loaded records, mark them
	/// unshown and rewind the cursor, so playback starts again from the first record.
	/// </summary>
	public void StartGame(GameType type)
	{
		if(type==GameType.Normal)
		{
			m_Records.Clear();
		}else if(type==GameType.RePlaySelf)
		{
			Ver=1;
			foreach(RecordItem Record in m_Records)
			{
				Record.Show=false;
			}
			m_iSegPos=0;
		}else if(type==GameType.RePlayOther)
		{
			foreach(RecordItem Record in m_Records)
			{
				Record.Show=false;
			}
			m_iSegPos=0;
		}
	}
	
	public void StopGame(int iID, int iHard, int iScore, int iHit, int iMaxHit, int iMis, int iBomb, int iMaxUnClickCount)
	{
		ID=iID;
		Hard=iHard;
		Score=iScore;
		Hit=iHit;
		MaxHit=iMaxHit;
		Mis=iMis;
		Bomb=iBomb;
		MaxUnClickCount=iMaxUnClickCount;
	}
	
	public void ExitGame()
	{
		m_Records.Clear();
	}
	
	/// <summary>
	/// Builds the same XML as Write but returns it encrypted instead of saving it, and the result
	/// is null if encryption fails.
	/// </summary>
	public byte[] UpLoad()
	{
		string strXML="";
		using(MemoryStream ms=new MemoryStream())
		{
			XmlWriterSettings xws=new XmlWriterSettings();
			// UTF8Encoding(false) keeps a byte-order mark out of the stream, so the decoded string
			// starts with the XML declaration.
			xws.Encoding=new UTF8Encoding(false);
			using(XmlWriter xw=XmlWriter.Create(ms, xws))
			{
				xw.WriteStartDocument(false);
				xw.WriteStartElement("root");
				// The version attribute is always written as 1, not taken from Ver.
				xw.WriteStartAttribute("ver"); xw.WriteValue(1); xw.WriteEndAttribute();
				xw.WriteStartAttribute("id"); xw.WriteValue(ID); xw.WriteEndAttribute();
				xw.WriteStartAttribute("hard"); xw.WriteValue(Hard); xw.WriteEndAttribute();
				xw.WriteStartAttribute("score"); xw.WriteValue(Score); xw.WriteEndAttribute();
				xw.WriteStartAttribute("hit"); xw.WriteValue(Hit); xw.WriteEndAttribute();
				xw.WriteStartAttribute("maxhit"); xw.WriteValue(MaxHit); xw.WriteEndAttribute();
				xw.WriteStartAttribute("mis"); xw.WriteValue(Mis); xw.WriteEndAttribute();
				xw.WriteStartAttribute("bomb"); xw.WriteValue(Bomb); xw.WriteEndAttribute();
				xw.WriteStartAttribute("maxunclickcount"); xw.WriteValue(MaxUnClickCount); xw.WriteEndAttribute();
				
				foreach(RecordItem Record in m_Records)
				{
					xw.WriteStartElement("item");
					xw.WriteStartAttribute("time"); xw.WriteValue(Record.GameTime); xw.WriteEndAttribute();
					xw.WriteStartAttribute("type"); xw.WriteValue((int)Record.Type); xw.WriteEndAttribute();
					xw.WriteStartAttribute("index"); xw.WriteValue(Record.Index); xw.WriteEndAttribute();
					xw.WriteStartAttribute("posx"); xw.WriteValue(Record.Pos.x); xw.WriteEndAttribute();
					xw.WriteStartAttribute("posy"); xw.WriteValue(Record.Pos.y); xw.WriteEndAttribute();
					xw.WriteStartAttribute("startposx"); xw.WriteValue(Record.StartPos.x); xw.WriteEndAttribute();
					xw.WriteStartAttribute("startposy"); xw.WriteValue(Record.StartPos.y); xw.WriteEndAttribute();
					xw.WriteEndElement();
				}
				
				xw.WriteEndElement();
				xw.WriteEndDocument();
			}
			strXML=Encoding.UTF8.GetString(ms.ToArray());
		}
		
		byte[] FileContent=Encrypt(strXML);
		return FileContent;
	}
	
	public void Write()
	{
		string strXML="";
		using(MemoryStream ms=new MemoryStream())
		{
			XmlWriterSettings xws=new XmlWriterSettings();
			xws.Encoding=new UTF8Encoding(false);
			using(XmlWriter xw=XmlWriter.Create(ms, xws))
			{
				xw.WriteStartDocument(false);
				xw.WriteStartElement("root");
				xw.WriteStartAttribute("ver"); xw.WriteValue(1); xw.WriteEndAttribute();
				xw.WriteStartAttribute("id"); xw.WriteValue(ID); xw.WriteEndAttribute();
				xw.WriteStartAttribute("hard"); xw.WriteValue(Hard); xw.WriteEndAttribute();
				xw.WriteStartAttribute("score"); xw.WriteValue(Score); xw.WriteEndAttribute();
				xw.WriteStartAttribute("hit"); xw.WriteValue(Hit); xw.WriteEndAttribute();
				xw.WriteStartAttribute("maxhit"); xw.WriteValue(MaxHit); xw.WriteEndAttribute();
				xw.WriteStartAttribute("mis"); xw.WriteValue(Mis); xw.WriteEndAttribute();
				xw.WriteStartAttribute("bomb"); xw.WriteValue(Bomb); xw.WriteEndAttribute();
				xw.WriteStartAttribute("maxunclickcount"); xw.WriteValue(MaxUnClickCount); xw.WriteEndAttribute();
				
				foreach(RecordItem Record in m_Records)
				{
					xw.WriteStartElement("item");
					xw.WriteStartAttribute("time"); xw.WriteValue(Record.GameTime); xw.WriteEndAttribute();
					xw.WriteStartAttribute("type"); xw.WriteValue((int)Record.Type); xw.WriteEndAttribute();
					xw.WriteStartAttribute("index"); xw.WriteValue(Record.Index); xw.WriteEndAttribute();
					xw.WriteStartAttribute("posx"); xw.WriteValue(Record.Pos.x); xw.WriteEndAttribute();
					xw.WriteStartAttribute("posy"); xw.WriteValue(Record.Pos.y); xw.WriteEndAttribute();
					xw.WriteStartAttribute("startposx"); xw.WriteValue(Record.StartPos.x); xw.WriteEndAttribute();
					xw.WriteStartAttribute("startposy"); xw.WriteValue(Record.StartPos.y); xw.WriteEndAttribute();
					xw.WriteEndElement();
				}
				
				xw.WriteEndElement();
				xw.WriteEndDocument();
			}
			strXML=Encoding.UTF8.GetString(ms.ToArray());
		}
		
		byte[] FileContent=Encrypt(strXML);
		
		if(FileContent==null) return;
		
		try
		{
			// The name is Game, then the ID, then a letter for the difficulty, so ID 12 at Hard 1
			// saves as Game12B.gpy. A Hard outside 0 to 2 adds no letter. FileMode.Create
			// overwrites an earlier save, and any IO failure is dropped.
			string strGamePlayYoSavePath="Game";
			strGamePlayYoSavePath += ID;
			switch (Hard)
			{
			case 0:strGamePlayYoSavePath += "A";break;
			case 1:strGamePlayYoSavePath += "B";break;
			case 2:strGamePlayYoSavePath += "C";break;
			}
			FileStream fsSave=new FileStream(Conf.Instance.m_ConfAndroid.GPYPath+strGamePlayYoSavePath+".gpy", FileMode.Create);
			fsSave.Write(FileContent, 0, FileContent.Length);
			fsSave.Close();
		}catch
		{
			return;
		}
	}
	
	public bool Read(string strFile)
	{
		// Records are cleared first, so a failed read leaves an empty record list while the header
		// properties keep their old values.
		m_Records.Clear();
		
		string strXML="";
		try
		{
			FileStream fsFile=new FileStream(strFile, FileMode.Open);
			byte[] bContent=new byte[(int)fsFile.Length];
			fsFile.Read(bContent, 0, bContent.Length);
			fsFile.Close();
			
			strXML=Decrypt(bContent);
		}catch
		{
			return false;
		}
		
		// Decrypt reports every failure as an empty string, so empty text means the file was empty
		// or could not be decrypted.
		if(strXML.Length==0) return false;
		
		try
		{
			XmlTextReader xReader=new XmlTextReader(new StringReader(strXML));
			// With no resolver set, external resources referenced from the XML are not loaded.
			xReader.XmlResolver=null;
			using(xReader)
			{
				while (xReader.Read()) 
				{
					if (xReader.NodeType == XmlNodeType.Element) {
						if (xReader.Name.CompareTo("root") == 0) {
							Ver = Parse.str2int(xReader.GetAttribute("ver"));
							ID = Parse.str2int(xReader.GetAttribute("id"));
							Hard = Parse.str2int(xReader.GetAttribute("hard"));
							Score = Parse.str2int(xReader.GetAttribute("score"));
							Hit = Parse.str2int(xReader.GetAttribute("hit"));
							MaxHit = Parse.str2int(xReader.GetAttribute("maxhit"));
							Mis = Parse.str2int(xReader.GetAttribute("mis"));
							Bomb = Parse.str2int(xReader.GetAttribute("bomb"));
							MaxUnClickCount = Parse.str2int(xReader.GetAttribute("maxunclickcount"));
						} else if (xReader.Name.CompareTo("item") == 0) {
							// Each item element becomes one record through the float overload.
							// Records keep file order, which is the order GetRecord scans them in.
							AddRecord((float)Parse.str2Double(xReader.GetAttribute("time")),
							  			(RecordType)Parse.str2int(xReader.GetAttribute("type")),
							  			Parse.str2int(xReader.GetAttribute("index")),
							  			(float)Parse.str2Double(xReader.GetAttribute("posx")),
							  			(float)Parse.str2Double(xReader.GetAttribute("posy")),
							  			(float)Parse.str2Double(xReader.GetAttribute("startposx")),
							  			(float)Parse.str2Double(xReader.GetAttribute("startposy")));
						}
					}
				}
			}
		}catch
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Appends under a lock on this instance; every AddRecord overload takes the same lock. For
	/// touch events, Index holds the finger index.
	/// </summary>
	public void AddRecord(float fGameTime, RecordType type, int fingerIndex, Vector2 fingerPos, Vector2 startPos)
	{
		RecordItem Record=new RecordItem();
		lock(this)
		{
			Record.GameTime=fGameTime;
			Record.Type=type;
			Record.Index=fingerIndex;
			Record.Pos=fingerPos;
			Record.StartPos=startPos;
			m_Records.Add(Record);
		}
	}
	
	public void AddRecord(float fGameTime, RecordType type, int fingerIndex, float fingerPosX, float fingerPosY, float startPosX, float startPosY)
	{
		AddRecord(fGameTime, type, fingerIndex, new Vector2(fingerPosX, fingerPosY), new Vector2(startPosX, startPosY));
	}
	
	/// <summary>
	/// Score-event overload: the score is stored in Index and StartPos is zero, and UpLoad and
	/// Write serialize it like any other record.
	/// </summary>
	public void AddRecord(float fGameTime, RecordType type, int iScore, Vector2 Pos)
	{
		RecordItem Record=new RecordItem();
		lock(this)
		{
			Record.GameTime=fGameTime;
			Record.Type=type;
			Record.Index=iScore;
			Record.Pos=Pos;
			Record.StartPos=Vector2.zero;
			m_Records.Add(Record);
		}
	}
	
	/// <summary>
	/// Returns the first unshown record at or before fGameTime and marks it shown, or returns null
	/// if none is due; later records are skipped rather than ending the scan. With records at 1.0,
	/// 2.0 and 3.0 and fGameTime 2.5, calls return 1.0 (cursor 1), then 2.0 (cursor 2), then null
	/// with the cursor left at 2.
	/// </summary>
	public RecordItem GetRecord(float fGameTime)
	{
		bool bGet=false;
		for(int i=m_iSegPos;i<m_Records.Count;i++)
		{
			RecordItem Record=m_Records[i];
			// Mathf.Approximately lets a record whose time differs from fGameTime only by float
			// rounding count as due.
			if(Record.GameTime<fGameTime || Mathf.Approximately(Record.GameTime,fGameTime))
			{
				if(Record.Show==false)
				{
					Record.Show=true;
					if(!bGet)
					{
						// The cursor moves past the returned record only when no unshown record
						// came before it in this scan.
						m_iSegPos=i+1;
					}
					return Record;
				}
			}
			// Reached only by records that were not returned. The first unshown one becomes the
			// cursor, and bGet then keeps a later return from moving it.
			if(Record.Show==false && bGet==false)
			{
				m_iSegPos=i;
				bGet=true;
			}
		}
		return null;
	}
	
	private byte[] Encrypt(string strXML)
	{
		// Empty text gives null, and any exception during encryption also gives null, which Write
		// treats as nothing to save.
		if(strXML.Length==0) return null;
		try
		{
			// The key and IV are fixed ASCII strings that must match those in Decrypt, or saved
			// files cannot be read back.
			byte[] LeftKey = Encoding.ASCII.GetBytes("RC2_KEY_PLACEHLD");
			byte[] RightKey = Encoding.ASCII.GetBytes("RC2_IV_PLACEHOLD");
			byte[] bContent=Encoding.UTF8.GetBytes(strXML);
			SymmetricAlgorithm sa=new RC2CryptoServiceProvider();
			MemoryStream ms=new MemoryStream();
			CryptoStream cs=new CryptoStream(ms,sa.CreateEncryptor(LeftKey,RightKey),CryptoStreamMode.Write);
			cs.Write(bContent,0,bContent.Length);
			cs.FlushFinalBlock();
			return ms.ToArray();
		}catch
		{
		}
		return null;
	}
	
	private string Decrypt(byte[] buffer)
	{
		// Null or empty input returns an empty string, and so does any decryption failure, such as
		// a wrong key or damaged padding.
		if(buffer==null || buffer.Length==0) return "";
		try
		{
			byte[] LeftKey = Encoding.ASCII.GetBytes("RC2_KEY_PLACEHLD");
			byte[] RightKey = Encoding.ASCII.GetBytes("RC2_IV_PLACEHOLD");
			SymmetricAlgorithm sa=new RC2CryptoServiceProvider();
			MemoryStream ms=new MemoryStream();
			CryptoStream cs=new CryptoStream(ms,sa.CreateDecryptor(LeftKey,RightKey),CryptoStreamMode.Write);
			cs.Write(buffer,0,buffer.Length);
			cs.FlushFinalBlock();
			return Encoding.UTF8.GetString(ms.ToArray());
		}catch{
		}
		return "";
	}
}
