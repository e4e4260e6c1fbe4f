/*
 * Uploads one play result with its replay file to the rank server on a worker thread, then refills
 * the caller's rank list from the reply. UpRankLoad stores the values and a hashed code. The
 * worker then logs in, sends a result packet and the file chunks, waits for a complete reply and
 * parses it. Progress is set to 1 on start, 2 after login, 10 on success and -1 on failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;

public class RankNet:MiteNoNet
{
	protected string m_strCode="";
	private int m_iID;
	private int m_iHard;
	private SafeNumber m_Score=new SafeNumber(50);
	private SafeNumber m_Hit=new SafeNumber(50);
	private SafeNumber m_MaxHit=new SafeNumber(50);
	private SafeNumber m_Mis=new SafeNumber(50);
	private SafeNumber m_Bomb=new SafeNumber(50);
	private byte[] m_FileContent=null;
	
	private List<RankItem> m_Ranks;
	
	
	/// <summary>
	/// The rank list is kept by reference, and the worker thread clears and fills that same list,
	/// so it is complete only once Progress reaches 10.
	/// </summary>
	public RankNet(string strIP,int iPort,string strUuid,List<RankItem> Ranks):base(strIP,iPort,strUuid, Conf.Instance.Ver)
	{
		m_Ranks=Ranks;
	}
	
	public int Pos
	{
		set;
		get;
	}
	
	public int UploadPos
	{
		set;
		get;
	}
	
	public int LePoint
	{
		set;
		get;
	}
	
	public void UpRankLoad(int iID, int iHard, int iScore, int iHit, int iMaxHit, int iMis, int iBomb, byte[] FileContent)
	{
		Progress=1;
		m_iID=iID;
		m_iHard=iHard;
		m_Score.Set(iScore);
		m_Hit.Set(iHit);
		m_MaxHit.Set(iMaxHit);
		m_Mis.Set(iMis);
		m_Bomb.Set(iBomb);
		m_FileContent=FileContent;
		
		
		string strCode=m_strUuid+iID+iHard+"RANK_SALT_PLACEHOLDER";
		MD5 md5=new MD5CryptoServiceProvider();
		byte[] MD5Data=md5.ComputeHash(Encoding.Default.GetBytes(strCode));
		md5.Clear();
		m_strCode="";
		// Hex-encodes the 16-byte MD5 digest. ToString("x") drops leading zeros, so PadLeft turns
		// byte 0x0A into "0a", giving 32 characters.
		for(int i=0;i<MD5Data.Length;i++)
		{
			m_strCode+=MD5Data[i].ToString("x").PadLeft(2,'0');
		}
		System.Threading.Thread LoadThread=new System.Threading.Thread(ThreadUpRankLoadWorker);
		LoadThread.Start();
	}
	
	private void ThreadUpRankLoadWorker()
	{
		if(!Login())
		{
			m_ClientSocket.Close();
			Progress=-1;
			return;
		}
		Progress=2; 
		
		if(!UpRankLoad())
		{
			m_ClientSocket.Close();
			Progress=-1;
			return;
		}
		m_ClientSocket.Close();
		Progress=10;
	}
	
	private bool UpRankLoad()
	{
		try
		{
			uint iFileLength=0;
			if(m_FileContent!=null) iFileLength=(uint)m_FileContent.Length;
			
			//通知
			NetTag SendTag=new NetTag();
			// The first uint is written as 0 and is later passed again at position 0 with the
			// packet's byte count. The reply parser reads its first 4 bytes the same way, as the
			// total length.
			SendTag.AddUInt(-1, 0);
			SendTag.AddUShort(16);
			SendTag.AddString(m_strUuid);
			SendTag.AddString(m_strCode);
			SendTag.AddUInt(-1, (uint)m_iID);
			SendTag.AddUInt(-1, (uint)m_iHard);
			SendTag.AddUInt(-1, (uint)m_Score.Get());
			SendTag.AddUInt(-1, (uint)m_Hit.Get());
			SendTag.AddUInt(-1, (uint)m_MaxHit.Get());
			SendTag.AddUInt(-1, (uint)m_Mis.Get());
			SendTag.AddByte((byte)m_Bomb.Get());
			SendTag.AddUInt(-1, iFileLength);
			SendTag.AddUInt(0, (uint)SendTag.GetCount());
			m_ClientSocket.Send(SendTag.GetByte());
			
			//发送文件
			for(int i=0;i<iFileLength;i+=4000)
			{
				int iLeaveSize=(int)iFileLength-i;
				int iSendSize=UnityEngine.Mathf.Min(4000,iLeaveSize);
				NetTag FileSendTag=new NetTag();
				FileSendTag.AddUInt(-1, 0);
				FileSendTag.AddUShort(18);
				FileSendTag.AddUInt(-1, (uint)i);
				FileSendTag.Add(m_FileContent, i, iSendSize);
				FileSendTag.AddUInt(0, (uint)FileSendTag.GetCount());
				m_ClientSocket.Send(FileSendTag.GetByte());
			}
			
			//接收数据
			NetTag RecvTag=new NetTag();
			// Gathers bytes until the 6-byte header is present and the declared length fits,
			// sleeping 500 ms while the reply is partial. A closed connection fails the upload.
			while(true)
			{
				int iLen=m_ClientSocket.Receive(m_Receives);
				if(iLen<=0) return false;
				RecvTag.Add(m_Receives, 0, iLen);
				if(RecvTag.GetCount()<6)continue;
				RecvTag.SetPos(0);
				int iTag=(int)RecvTag.ReadUInt();
				if(iTag>RecvTag.GetCount()) 
				{
					System.Threading.Thread.Sleep(500);
					continue;
				}
				break;
			}
			RecvTag.SetPos(6);
			// The list is cleared only after a full reply has arrived, so a failed receive leaves
			// the old ranks in place.
			m_Ranks.Clear();
			Pos=(int)RecvTag.ReadUInt();
			UploadPos=(int)RecvTag.ReadUInt();
			LePoint=(int)RecvTag.ReadUInt();
			while(RecvTag.GetPos()<RecvTag.GetCount())
			{
				uint iScore=RecvTag.ReadUInt();
				uint iHit=RecvTag.ReadUInt();
				uint iMaxHit=RecvTag.ReadUInt();
				uint iMis=RecvTag.ReadUInt();
				uint iIsBomb=RecvTag.ReadByte();
				String strName=RecvTag.ReadString();
				String strTime=RecvTag.ReadString();
				String strGPY=RecvTag.ReadString();
				
				RankItem Rank=new RankItem();
				Rank.Score=iScore.ToString();
				Rank.Hit =iHit.ToString();
				Rank.MaxHit=iMaxHit.ToString();
				Rank.Mis=iMis.ToString();
				Rank.Bomb=(iIsBomb==0)?false:true;
				Rank.UserUuid=strName;
				Rank.UpdateTime=strTime;
				Rank.GPY=strGPY;
				m_Ranks.Add(Rank);
			}
		}catch
		{
			return false;
		}
		return true;
	}
}
